/*
 * JSON endpoints that read and maintain home-control rows (sysHomeControls), each identified by a
 * type code plus a locale code. Every handler applies the same gate: a non-empty session user
 * flagged as department manager ("Y"), a POST request, and a Content-Type of exactly
 * application/json. It then deserializes a USysHomeControl from the raw body and uses its
 * TypeCodeSelected and LocaleCodeSelected as the key. Select returns a copy of the matching row,
 * Delete removes it, AddCategory inserts a row when the pair is free, and UpdateCategory inserts
 * or renames depending on the posted Code. Every answer is JSON with isSuccess plus msg or data,
 * and refusals still return HTTP 200.
 */
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using FenraNia.Code;
using FenraNia.Tables;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.FluentUI.AspNetCore.Components;
using Brasator;
using Brasator.FenraNia.Data;

namespace FenraNia.Pages.office.mgmt.cms.config
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        
        int _intEmployeeRoleId;
        string _strEmployeeTypeCode;
        
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        

        [BindProperty]
        public int intTypeId {get; set;}
        
        [BindProperty]
        public string strTypeName {get; set;}

        /// <summary>
        /// The page renders with no data; the script then fetches and changes rows through the JSON
        /// handlers below.
        /// </summary>
        public void OnGet()
        {
            
        }
        
        /// <summary>
        /// Returns the row for the posted type code and locale code, or a refusal message.
        /// </summary>
        public ActionResult OnPostSelect()
        {
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            string _strUserId = session.GetString("strUserId") ?? "";
            string _strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            string _strUserIsDepartmentManager = session.GetString("strUserIsDepartmentManager") ?? "";
            
            // Only a signed-in department manager may read the rows.
            if (_strUserId == "" || _strUserIsDepartmentManager != "Y") {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["msgNoPermission"]
                });
            }
            
            // Any method other than POST gets the nomethod message.
            if (HttpContext.Request.Method != "POST")
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["nomethod"]
                });
            }
            
            var ct = HttpContext.Request.Headers["Content-Type"];
            
            // The comparison is exact, so "application/json; charset=utf-8" does not match and is
            // answered with noinput.
            if (HttpContext.Request.Headers["Content-Type"] != "application/json")
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["noinput"]
                });
            }
            
            USysHomeControl? model;
            
            // The body is read as a stream and deserialized directly; a body of literal null
            // yields null and is answered with noinput, while malformed JSON makes Deserialize
            // throw.
            using (var inputStream = HttpContext.Request.BodyReader.AsStream())
            {
                model = System.Text.Json.JsonSerializer.Deserialize<USysHomeControl>(inputStream);
                
                
                inputStream.Close();
            }
            
            if (model == null)
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["noinput"]
                });
            }
            
            // All rows for the type code are loaded from the database and then narrowed by locale
            // in memory.
            var listSysHome = dbContext.sysHomeControls.Where(x => x.Code == model.TypeCodeSelected).ToList();
            // An unknown type code and a known code in the wrong locale both answer noexists.
            if (listSysHome.Count == 0)
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["noexists"]
                });
            }

            var filterSysHome = listSysHome.Where(x => x.LocaleCode == model.LocaleCodeSelected);
            if (filterSysHome.Count() == 0)
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["noexists"]
                });
            }
            
            // The first match is cloned and cast back to USysHomeControl, and that object is what
            // goes into data.
            var clsSysHome = (USysHomeControl) filterSysHome.First().Clone();
            
                        
            return new JsonResult(new { 
                isSuccess = true, 
                data = clsSysHome
            });
        }
        
        /// <summary>
        /// Deletes the row for the posted type code and locale code, under the same gate and body
        /// rules as OnPostSelect.
        /// </summary>
        public ActionResult OnPostDelete()
        {
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            string _strUserId = session.GetString("strUserId") ?? "";
            string _strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            string _strUserIsDepartmentManager = session.GetString("strUserIsDepartmentManager") ?? "";
            
            if (_strUserId == "" || _strUserIsDepartmentManager != "Y") {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["msgNoPermission"]
                });
            }
            
            if (HttpContext.Request.Method != "POST")
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["nomethod"]
                });
            }
            
            var ct = HttpContext.Request.Headers["Content-Type"];
            
            if (HttpContext.Request.Headers["Content-Type"] != "application/json")
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["noinput"]
                });
            }
            
            USysHomeControl? model;
            
            using (var inputStream = HttpContext.Request.BodyReader.AsStream())
            {
                model = System.Text.Json.JsonSerializer.Deserialize<USysHomeControl>(inputStream);
                
                inputStream.Close();
            }
            
            if (model == null)
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["noinput"]
                });
            }
            
            // All locales of the type code are loaded first, so the response can return them.
            var clsSysHome = dbContext.sysHomeControls.Where(x => x.Code == model.TypeCodeSelected).ToList();
            if (clsSysHome.Count == 0)
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["noexists"]
                });
            }
            
            var filterSysHome = clsSysHome.Where(x => x.LocaleCode == model.LocaleCodeSelected);
            
            if (filterSysHome.Count() == 0) {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["noexists"]
                });
            }
            
            // Only the first row that matches both codes is removed.
            dbContext.sysHomeControls.Remove(filterSysHome.First());
            dbContext.SaveChanges();
    
            // data is the list loaded before the removal, so it still includes the deleted row;
            // code repeats the type code for the caller.
            return new JsonResult(new { 
                isSuccess = true, 
                data = clsSysHome,
                code = model.TypeCodeSelected
            });
        }

        /// <summary>
        /// Inserts a row for a type code and locale code that are not yet used together.
        /// </summary>
        public ActionResult OnPostAddCategory()
        {
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            string _strUserId = session.GetString("strUserId") ?? "";
            string _strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            string _strUserIsDepartmentManager = session.GetString("strUserIsDepartmentManager") ?? "";
            
            if (_strUserId == "" || _strUserIsDepartmentManager != "Y") {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["msgNoPermission"]
                });
            }
            
            if (HttpContext.Request.Method != "POST")
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["nomethod"]
                });
            }
            
            var ct = HttpContext.Request.Headers["Content-Type"];
            
            if (HttpContext.Request.Headers["Content-Type"] != "application/json")
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["noinput"]
                });
            }
            
            USysHomeControl? model;
            
            using (var inputStream = HttpContext.Request.BodyReader.AsStream())
            {
                model = System.Text.Json.JsonSerializer.Deserialize<USysHomeControl>(inputStream);
                
                inputStream.Close();
            }
            
            if (model == null)
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["noinput"]
                });
            }
            
            // The count runs in the database; an existing pair is refused with the exists message,
            // so each code and locale pair is added once through this handler.
            var filterSysHome = dbContext.sysHomeControls.Where(x => x.Code == model.TypeCodeSelected && x.LocaleCode == model.LocaleCodeSelected);
            if (filterSysHome.Count() != 0)
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["exists"]
                });
            }
            
            // Status and type are left null, so TotalNumber on the type list, which filters on
            // TypeId, never counts a row added here.
            dbContext.sysHomeControls.Add(new USysHomeControl(){
                Code = model.TypeCodeSelected,
                Name = model.Name,
                LocaleCode = model.LocaleCodeSelected,
                LocaleName = model.LocaleName,
                StatusId = null,
                StatusName = null,
                TypeId = null
            });
            dbContext.SaveChanges();

            // The new row is read back by its code and locale and returned as data.
            return new JsonResult(new { 
                isSuccess = true, 
                data = dbContext.sysHomeControls.First((x => x.Code == model.TypeCodeSelected && x.LocaleCode == model.LocaleCodeSelected))
            });
        }
        
        /// <summary>
        /// Saves a row from the posted JSON: it inserts when Code is "0" and otherwise renames the
        /// existing row with the same code and locale.
        /// </summary>
        public ActionResult OnPostUpdateCategory()
        {
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            string _strUserId = session.GetString("strUserId") ?? "";
            string _strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            string _strUserIsDepartmentManager = session.GetString("strUserIsDepartmentManager") ?? "";
            
            if (_strUserId == "" || _strUserIsDepartmentManager != "Y") {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["msgNoPermission"]
                });
            }
            
            if (HttpContext.Request.Method != "POST")
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["nomethod"]
                });
            }
            
            var ct = HttpContext.Request.Headers["Content-Type"];
            
            if (HttpContext.Request.Headers["Content-Type"] != "application/json")
            {
                return new JsonResult(new { 
                    isSuccess = false,
                    msg = _stringLocalizer["noinput"]
                });
            }
            
            var jsonModel = new USysHomeControl();
            
            using (var inputStream = HttpContext.Request.BodyReader.AsStream())
            {
                jsonModel = System.Text.Json.JsonSerializer.Deserialize<USysHomeControl>(inputStream);
                
                inputStream.Close();
            }
            
            USysHomeControl clsSysHome;
            
            // A null body skips both branches and falls through to the noinput answer at the end.
            if (jsonModel != null)
            {
                // simulate (new)
                if (jsonModel.Code == "0")
                {
                    // The object is added and tracked, and after SaveChanges the same object is
                    // returned as data.
                    clsSysHome = new USysHomeControl()
                    {
                        Code = jsonModel.TypeCodeSelected,
                        Name = jsonModel.Name,
                        LocaleCode = jsonModel.LocaleCodeSelected,
                        LocaleName = jsonModel.LocaleName,
                        StatusId = null,
                        StatusName = null,
                        TypeId = null
                    };
                    dbContext.sysHomeControls.Add(clsSysHome);
                } 
                // simulate (update)
                else
                {
                    // Takes the first row matching the pair; with no match, indexing the empty
                    // list throws, so there is no JSON refusal on this path.
                    clsSysHome = dbContext.sysHomeControls.Where(x => x.Code == jsonModel.TypeCodeSelected && x.LocaleCode == jsonModel.LocaleCodeSelected).ToList()[0];
                    clsSysHome.Name = jsonModel.Name;
                    // LocaleCode is set to the value the row was just matched on, so only Name and
                    // LocaleName actually change.
                    clsSysHome.LocaleCode = jsonModel.LocaleCodeSelected;
                    clsSysHome.LocaleName = jsonModel.LocaleName;
                }
                
                dbContext.SaveChanges();
                
                return new JsonResult(new { 
                    isSuccess = true, 
                    data = clsSysHome
                });
            }
            
            return new JsonResult(new { 
                isSuccess = false,
                msg = _stringLocalizer["noinput"]
            });
        }
    }
}
