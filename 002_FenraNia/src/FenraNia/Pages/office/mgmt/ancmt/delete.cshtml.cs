/*
 * Deletes one announcement on a posted request after gating the session user through two
 * permission lookups. OnPost reads the user and department ids from the session, refuses a
 * non-positive id, and then requires a department-role row and a register row whose role and type
 * code fall in fixed sets. Each refusal puts a message in strMessage and returns, so the page
 * renders that message instead of redirecting. Only when both checks pass and the announcement row
 * exists is it removed with a set-based delete, and the browser is sent back to the list page
 * given by the pager value.
 */
using System.Data;
using System.Data.SqlTypes;
using FenraNia.Code;
using FenraNia.Tables;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.FluentUI.AspNetCore.Components;
using Brasator.FenraNia.Data;



namespace FenraNia.Pages.office.mgmt.ancmt
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class deleteModel : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;
        
        long _intOldPage;
        long _intAnnouncementId;
        /// <summary>
        /// Null means nothing to report; every refusal path sets it before returning.
        /// </summary>
        public string strMessage = null;
        
        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from the "id" key on GET as well as POST, so an id in the query string reaches the
        /// posted form; a missing or unparsable value leaves 0, which OnPost reports as not
        /// existing.
        /// </summary>
        [BindProperty (Name = "id", SupportsGet = true)]
        public long intAnnouncementId { get; set; }

        [BindProperty (Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        public void OnPost()
        {
            var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
            var session = new FenraNia.Code.SessionService(this.HttpContext);
            
            // Missing session values become empty strings, so the lookups below match no rows
            // instead of comparing against null.
            string _strUserId = session.GetString("strUserId") ?? "";
            string _strUserDepartmentId = session.GetString("strUserDepartmentId") ?? "";
            
            
            if (intPage<=0)
            {
                _intOldPage = 0;
            }
            else
            {
                _intOldPage=intPage;
            }
            
            if (intAnnouncementId <= 0)
            {
                strMessage = _stringLocalizer["notexists"];
                return;
            }
            
            
            // check department role
            dbContext.uxdepartmentroles.Where(
                x => x.UserId == _strUserId
                    && x.RoleId == 100534
            ).ToList();

            List<uxdepartmentrole> lstDepartmentRole = dbContext.uxdepartmentroles.Where(
                x => x.UserId == _strUserId
                && x.RoleId == 100534)
                .ToList();
                
            decimal decRoleId;
            // With no department-role row the delete is refused; each permission refusal prepends
            // a different literal to the localized text, so the shown message tells which check
            // stopped the request.
            if (lstDepartmentRole.Count == 0) {
                strMessage = "102"+_stringLocalizer["msgNoPermission"];
                return;
            }
            
            // Only the first returned row is examined, because the loop breaks after the check.
            foreach(var udr in lstDepartmentRole)
            {
                decRoleId = udr.RoleId;

                if (!((decRoleId >= 100521 && decRoleId <= 100528) || decRoleId == 100534)) {
                    strMessage = "112"+_stringLocalizer["msgNoPermission"];
                    return;
                }

                break;
            }
            
            
            dbContext.uxregisters.Where(
                x => x.UserId == _strUserId
                && x.DepartmentId == _strUserDepartmentId
            ).ToList();
            
            // Register rows must match both the session user and the session department.
            List<uxregister> lstUxRegister = dbContext.uxregisters.Where(x => x.UserId == _strUserId && x.DepartmentId == _strUserDepartmentId).ToList();

            if (lstUxRegister.Count == 0) {
                strMessage = "124"+_stringLocalizer["msgNoPermission"];
                return;
            }

            decimal decEmployeeRoleId;
            foreach(var ur in lstUxRegister)
            {
                decEmployeeRoleId = ur.EmployeeRoleId;
                string _strEmployeeTypeCode = ur.EmployeeTypeCode;
                
                // The employee role must lie in 100514 to 100517 inclusive; for example 100518 is
                // refused.
                if (decEmployeeRoleId < 100514 || decEmployeeRoleId > 100517) {
                    strMessage = "136"+_stringLocalizer["msgNoPermission"];
                    return;
                }

                // The type code must be one of the strings "0", "1", "2" or "3"; a null code fails
                // every comparison and is refused.
                if (_strEmployeeTypeCode != "0" && _strEmployeeTypeCode != "1" && _strEmployeeTypeCode != "2" && _strEmployeeTypeCode != "3") {
                    strMessage = "140"+_stringLocalizer["msgNoPermission"];
                    return;
                }
                break;
            }
            
            // AnnouncementId is stored as text, so the numeric id is compared through its decimal
            // string, for example 42 becomes "42".
            var clsAnnouncement = dbContext.announcements.Where(x => x.AnnouncementId == intAnnouncementId.ToString()).ToList();
            
            if (clsAnnouncement.Count == 0)
            {
                strMessage = "公告已被刪除: "+intAnnouncementId.ToString();
                return;
            }
            
            // ExecuteDelete sends the DELETE straight to the database without loading or tracking
            // the row, so no SaveChanges call follows.
            dbContext.announcements.Where(x => x.AnnouncementId == intAnnouncementId.ToString()).ExecuteDelete();
            
            
            // The original pager value is passed back so the list reopens on the page the user
            // came from.
            Response.Redirect("./index?pager="+intPage);
        }
    }
}
