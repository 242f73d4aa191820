/*
 * Mobile search for a run by its id. GET only sets the menu. POST runs flow.query's indexModel
 * search with a key lookup that answers only run_id, then turns the rows of dtbFlowRun into print
 * links.
 */
using System.Data;
using System.Data.Common;
using FenraNia.Code;
using FenraNia.Base;
using FenraNia.Flow;
using FenraNia.Identity;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace FenraNia.Pages.mobile.web.flow.list
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty]
        public string strRunId { get; set; }

        public long TotalItems;

        public DataTable dtbFlowRun;
        public string strMenu;

        public bool isPost;

        public string strPrintIcons;

        public string strMessage;

        private string strWhere;

        public void OnGet()
        {
            strMenu = MyBase.FlowMenu;
        }

        public void OnPost()
        {
            strMenu = MyBase.FlowMenu;
            // The lookup returns strRunId for the key run_id, or an empty string when it is null,
            // and an empty string for every other key.
            MyBase.Desktop<FenraNia.Pages.flow.query.indexModel>(this, desktop => desktop.Search(key => key == "run_id" ? strRunId ?? "" : ""));
            // Each row becomes a link to the print page labelled with its RUN_ID and followed by a
            // space, so rows 7 and 9 render as "7 9 ".
            strPrintIcons = string.Concat(dtbFlowRun.Rows.Cast<DataRow>().Select(row => $"<a href=\"/mobile/web/flow/print?id={row["RUN_ID"]}\">{row["RUN_ID"]}</a> "));
        }

        /// <summary>
        /// Returns TFlowService(0).IsReBackPriv for the signed-in user's id and the given run.
        /// </summary>
        public bool DisplayCallback(long runId)
        {
            return new TFlowService(0).IsReBackPriv(User.GetUserId(), runId);
        }

    }

}
