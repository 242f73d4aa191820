/*
 * Shows one gallery album with its files and comments, and takes new comments and reply deletions.
 * Every handler ends in OnGet, which counts a view, reads the post through clsPostCore, and loads
 * comments through procedure cmsPostListByPage1 under category 11 with this album's id. So each
 * POST, a new comment included, also adds a view.
 */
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
using FenraNia.Movement;
using FenraNia.Component;
using FenraNia.Storage;

namespace FenraNia.Pages.office.mgmt.cms.gallery
{
    [ValidateAntiForgeryToken]
	[Authorize]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }
        /// <summary>
        /// Comment text binds only on POST, so OnGet always sees it as null, and DeleteReply, whose
        /// form sends no text, too.
        /// </summary>
        [BindProperty] public string strContent { get; set; }
	    
		private long _postId;
		private string _content;
		public string strPostTitle;
		public string strDeptName;
		public string strUserName;
		public string strPostTime;
		public string strViewCount;
		public string strPostContent;
		public string strAttachment;
		public System.Data.DataTable dtbCmsComment;
		public string strMessage;

		/// <summary>The album with one more view, its files and its comments (category 11).</summary>
		public void OnGet()
		{
			// The view is counted before the post is read, so an id with no post still calls
			// AddView.
			clsPostCore.AddView(intPostId);
			System.Data.DataTable dtbCmsPost = clsPostCore.GetPost(intPostId);
			if (dtbCmsPost.Rows.Count > 0)
			{
				System.Data.DataRow dr = dtbCmsPost.Rows[0];
				strPostTitle = dr["strPostTitle"].ToString();
				strDeptName = dr["strDeptName"].ToString();
				strUserName = dr["strUserName"].ToString();
				// Converted to the server's local time and formatted in the current culture.
				strPostTime = Convert.ToDateTime(dr["dtmPublishedTime"]).ToLocalTime().ToString();
				strViewCount = dr["intViewCount"].ToString();
				strPostContent = dr["htmlContent"].ToString();
				// Filled only when the post exists, so otherwise strAttachment stays null.
				strAttachment = clsAttachmentService.List(_stringLocalizer, 5, intPostId.ToString(), User);
			}
			else
			{
				strMessage += _stringLocalizer["post_data_not_found"] + "<br />";
			}

			clsSQL objSQL = new();
			objSQL.strProcedureName = "cmsPostListByPage1";
			// Covers a fixed early date through the end of today, so every comment made so far is
			// in range.
			objSQL.ArrParameters.AddRange(new object[] { 11, intPostId, "", "", "2020-01-01 00:00:00.000", DateTime.Now.ToString("yyyy-MM-dd") + " 23:59:59.997", 0, -1, 10 });
			dtbCmsComment = clsDataAccess.GetTableBySQL(objSQL.strProcedureName + " " + objSQL.SQLParameters1(), objSQL.ArrParameters);
		}

		public string DisplayWithImagePreview(string userId, string attachmentId, string currentCulture)
        {
			return CmsFunction.GetUserPicturePreviewTemplate(userId, attachmentId, string.Empty, string.Empty, "70", "70", currentCulture);
        }

		public void OnPostDeleteReply()
		{
			// The text Delete returns becomes the message, then OnGet rebuilds the page and adds a
			// view.
			strMessage = clsPostCore.Delete(Convert.ToInt64(Request.Query["postid"]), Convert.ToInt64(Request.Query["commentid"]), new clsUserInfo().GetUserId(User));
			OnGet();
		}

		/// <summary>Adds the comment (category 11) when the form is sent with action=addComment, then shows the album.</summary>
		public void OnPost()
		{
			// A POST without action=addComment only reloads the album.
			if (Request.Query["action"] == "addComment")
			{
				clsUserInfo objUserInfo = new();
				string strUserIdSession = objUserInfo.GetUserId(User);
				string strUserGroupId = objUserInfo.GetUserGroupId(User);
				clsSQL objSQL = new();
				objSQL.strProcedureName = "cmsPostNew";
				// Category 11 with this album's id as parent, the same pair OnGet lists comments
				// by.
				objSQL.ArrParameters.AddRange(new object[] { 11, intPostId, 0, strUserIdSession, strUserGroupId, "", "", "", "",
					clsSysSecurity.BreakLine2R(clsSysSecurity.CleanString(strContent)), "N", "Y", "Y", "", 0, strUserIdSession, strUserGroupId });
				clsDataAccess.ExecuteNonQuery(objSQL.strProcedureName + " " + objSQL.SQLParameters1(), objSQL.ArrParameters, out Dictionary<string, object> outputParameters);
			}
			OnGet();
		}

    }//End of public class readModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.gallery
