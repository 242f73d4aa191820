/*
 * Searches gallery albums by title and date range, and shows the matches with thumbnails. GET only
 * fills a default range from 30 days ago to today. POST runs procedure cmsPostListByPage1 for
 * category 5 and sets the result table, the total count and a not-found message.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.VisualBasic;
using System.Dynamic;
using Microsoft.VisualBasic.FileIO;
using FenraNia.Code;
using System.Reflection.Metadata;
using Microsoft.Extensions.Configuration.UserSecrets;
using static System.Net.Mime.MediaTypeNames;
using System.Reflection.Emit;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using FenraNia.Component;



namespace FenraNia.Pages.office.mgmt.cms.gallery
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
        [BindProperty] public string strPostTitle { get; set; }
		[BindProperty] public string strBeginTime { get; set; }
		[BindProperty] public string strEndTime { get; set; }
        
        private string _postTitle;
		private string _beginTime;
		private string _endTime;
		public Boolean isPost;
		public Int64 TotalItems;
		public System.Data.DataTable dtbCmsPost;
		public string strMessage;

		public void OnGet()
		{
			strBeginTime = DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd");
			strEndTime = DateTime.Now.ToString("yyyy-MM-dd");
		}

		/// <summary>The albums (category 5) whose title has strPostTitle, written from strBeginTime to strEndTime.</summary>
		public void OnPost()
		{
			isPost = true;
			string strPostTitleEscape = clsSysSecurity.EscapeSqlLike(clsSysSecurity.CleanString(strPostTitle));
			// A blank start falls back to a fixed early date, and a given start day begins at
			// midnight.
			string strBeginDatetime = string.IsNullOrEmpty(strBeginTime) ? "2020-01-01" : strBeginTime + " 00:00:00.000";
			// A given end day d becomes "d 23:59:59.997", so the whole day is in range. A blank
			// end gives today's date with no time part, unlike the start branch.
			string strEndDatetime = string.IsNullOrEmpty(strEndTime) ? DateTime.Now.ToString("yyyy-MM-dd") : strEndTime + " 23:59:59.997";

			clsSQL objSQL = new();
			objSQL.strProcedureName = "cmsPostListByPage1";
			// The trailing 0, -1, 10 are the same values readModel passes when it lists comments.
			objSQL.ArrParameters.AddRange(new object[] { 5, 0, "", strPostTitleEscape, strBeginDatetime, strEndDatetime, 0, -1, 10 });
			// TotalItems comes back through the out parameter, apart from the rows in the table.
			dtbCmsPost = clsDataAccess.GetTableBySQL(objSQL.strProcedureName + " " + objSQL.SQLParameters1(), objSQL.ArrParameters, out TotalItems);

			// Appends to strMessage, so any earlier text in the request stays.
			if (dtbCmsPost.Rows.Count <= 0)
			{
				strMessage += _stringLocalizer["post_data_not_found"] + "<br />";
			}
		}

		/// <summary>
		/// Builds a gallery indexModel with a null localizer and this page's context, and returns
		/// its DisplayGalleryThumbnail result for the same arguments.
		/// </summary>
		public string DisplayGalleryThumbnail(string postId, string attachmentId, string homePicture)
		{
			return new indexModel(null) { PageContext = PageContext }.DisplayGalleryThumbnail(postId, attachmentId, homePicture);
		}
		
    }//End of public class queryModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.gallery
