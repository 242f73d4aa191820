/*
 * Marks a social office record as deleted for the signed-in user on POST, then returns to the work
 * report list at the page given by pager. The user id comes from the Sid claim, and each update
 * only sets the flag for the side, sender or receiver, that this user is on.
 */
using CoreNet.Service;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Localization;
using System.Security.Claims;

namespace FenraNia.Pages.office.workreport
{
    [Authorize]
    public class deleteModel : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;
        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intReportId { get; set; }
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        public void OnPost()
        {
            LibCommon pubCls = new LibCommon(HttpContext);
            List<SqlParameter> _sqlParas = new List<SqlParameter>
            {
                new SqlParameter("@record_id", intReportId),
                new SqlParameter("@user_id", Convert.ToInt64(HttpContext.User.FindFirst(ClaimTypes.Sid).Value))
            };
            // Both updates share one parameter list. A record the user both sent and received gets
            // both flags, and a record matching neither condition stays unchanged.
            pubCls.ExecuteSqlNoReturn("update OaSocial set OaDeleteFromFlag='1' where OaId=@record_id and OaFromUser=@user_id", ref _sqlParas);
            pubCls.ExecuteSqlNoReturn("update OaSocial set OaDeleteToFlag='1' where OaId=@record_id and OaToUser=@user_id", ref _sqlParas);
            Response.Redirect("/office/workreport?pager=" + CurrentPage);
        }
    }
}
