/*
 * Supports the type-list view with per-type row counts and localized text. TotalNumber counts
 * home-control rows for a type code and type id in the current culture, and returns "0" as text
 * when the session user is missing or not a department manager. strLocalizer looks up a key in
 * this page's resource strings.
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
    public class type_listModel : PageModel
    {
        private readonly IStringLocalizer<type_listModel> _stringLocalizer;
        private readonly CommonLocalizationService _localization;
        
        public type_listModel(CommonLocalizationService localization, IStringLocalizer<type_listModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
            this._localization = localization;
        }

        public void OnGet()
        {
            
        }
        
        public string TotalNumber(string typeCode, int dataTypeId)
        {
            int i = 0;
            
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            string _strUserId = session.GetString("strUserId") ?? "";
            string _strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            string _strUserIsDepartmentManager = session.GetString("strUserIsDepartmentManager") ?? "";
            
            if (_strUserId == "" || _strUserIsDepartmentManager != "Y") {
                return "0";
            }
            
            // The rows are loaded and then counted in memory; for example, code "news", type 3 and
            // culture "en-US" counts only rows with all three values, and rows with a null TypeId
            // never match.
            i = dbContext.sysHomeControls.Where(x => x.Code == typeCode && x.TypeId == dataTypeId && x.LocaleCode == _localization.CurrentCulture).ToList().Count;
            
            return i.ToString();
        }
        
        /// <summary>
        /// Lets the view fetch this page's strings by key.
        /// </summary>
        public string strLocalizer(string str)
        {
            return _stringLocalizer[str];
        }
    }
}
