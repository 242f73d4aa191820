/*
 * Lists workflow sorts and forms for a signed-in user, together with each form's flow type names.
 * OnGet loads both tables from the repositories and turns any failure into strMessage and a log
 * entry. While the page renders, GetFlowTypeNames looks up a form's names in the loaded form-type
 * table.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

using System;
using System.Data;
using System.Linq;

using FenraNia;
using FenraNia.Base;
using FenraNia.Code;

namespace FenraNia.Pages.flow.form
{
    [Authorize]
    public partial class indexModel : PageModel
    {
        #region 屬性定義

        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        [BindProperty(Name = "sort_id", SupportsGet = true)]
        public Int32 intSortId { get; set; }

        public DataTable dtbFlowSort;

        public DataTable dtbFlowFormType;

        public string strMessage;

        #endregion

        #region 建構函式

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        #endregion

        #region 方法定義

        public void OnGet()
        {
            try
            {
                // If this load throws, dtbFlowFormType stays null, and every later
                // GetFlowTypeNames call returns an empty string.
                this.dtbFlowSort = this._commonService.FlowSortRepository.GetList();

                this.dtbFlowFormType = this._commonService.FormGroupRepository.GetList(true);
            }
            catch (Exception ex)
            {
                this.strMessage = ex.Message;

                Logging jsLogging = new Logging(this._fileProviderFactory);

                jsLogging.CreateLogging(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// 取得流程名稱
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        public string GetFlowTypeNames(int formId)
        {
            string strReturn = string.Empty;

            try
            {
                if (dtbFlowFormType != null)
                {
                    // Does a linear search on each call and takes the first row with a matching
                    // form_id; Field<int> throws if that column holds DBNull.
                    var flowFormType = this.dtbFlowFormType.AsEnumerable()
                        .Where(row => row.Field<int>("form_id") == formId)
                        .FirstOrDefault();

                    // No matching row gives an empty string, while a DBNull name gives null,
                    // because Field<string> maps DBNull to null.
                    if (flowFormType != null)
                        strReturn = flowFormType.Field<string>("flow_type_names");
                    else
                        strReturn = string.Empty;
                }
            }
            catch (Exception ex)
            {
                this.strMessage = ex.Message;

                Logging jsLogging = new Logging(this._fileProviderFactory);

                jsLogging.CreateLogging(ex.Message, ex.StackTrace);
                // Unlike in OnGet, the error is logged and then rethrown, so it reaches the page
                // rendering.
                throw;
            }

            return strReturn;
        }

        #endregion
    }
}
