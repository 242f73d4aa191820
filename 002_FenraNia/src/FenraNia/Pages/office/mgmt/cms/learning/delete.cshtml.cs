using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using FenraNia;

namespace FenraNia.Pages.office.mgmt.cms.learning
{
    [Authorize()]
    public partial class deleteModel : PageModel
    {
        /// <summary>
        /// 文章编号
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId{ get; set; }

        /// <summary>
        /// 页数
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage{ get; set; }


        #region 删除文章方法

        /// <summary>
        /// 通过学习天地文章页直接删除
        /// </summary>
        public void OnPost()
        {
            // A negative id returns to the readfile page with the same id and pager. Any other id,
            // including 0, is handed to the column's delete with the id and pager.
            if(intPostId < 0)
            {
                Response.Redirect(ws_workstation + $"office/mgmt/cms/learning/readfile.shtml?type_id=16392580&id={intPostId}&pager={intPage}");
                return;
            }

            Response.Redirect($"../post/delete?type_id=16392580&id={intPostId}&pager={intPage}", false, true);
        }

        #endregion
    }
}
