/*
 * Shows one event post with its attachments and comments, and accepts new comments. OnGet bumps
 * the view count, loads the post row and formats its fields for the view, then checks the comment
 * privilege and loads the comment list. OnPost stores a comment and then reruns OnGet to rebuild
 * the page.
 */
using System;
using System.Data;
using FenraNia.Code;
using FenraNia.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using System.Transactions;
using Microsoft.Extensions.Localization;


namespace FenraNia.Pages.office.cms.events
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;
    	
    	public readModel(IStringLocalizer<readModel> stringLocalizer)
    	{
    		_stringLocalizer = stringLocalizer;
    	}
		
		/// <summary>
		/// Bound from the id query value on GET as well as on POST, so the comment post reuses the
		/// same post id.
		/// </summary>
		[BindProperty(Name = "id", SupportsGet = true)]
		public long intPostId { get; set; }
		
		public string strPostTitle = "";
		
		public string strDeptName = "";
		public string strUserName = "";
		public string strPostTime = "";
		public string strViewCount = "";
		public string strPostContent = "";
		public string strAttachment = "";

		[BindProperty]
		public string strContent { get; set; }
		
		public bool IsAllowComment = false;
		
		public DataTable dtbCmsComment;
		public string strMessage = "";
		
		public void OnGet()
		{
		    ParaClient oPara = SysPara.GetClientPara();
		
		    StringBuilder sb = new StringBuilder();
		
			string strPosterId = User.Identity.Name;

			//浏览量
			CmsFunction.AddViewCount(intPostId);

			DataTable dtb;

			// The view count has already been bumped, so an id with no matching row is still
			// counted before the not-found message is set.
			dtb = CmsFunction.GetAllCmsPostList("event_read", intPostId, 0, 1, 1, 1, "all");
			if (dtb.Rows.Count == 0)
			{
				strMessage = _stringLocalizer["post_data_not_found"];
				return;
			}
			DataRow dr = dtb.Rows[0];

			strPostTitle = dr["strPostTitle"].ToString();

			var customCulture = new System.Globalization.CultureInfo(oPara.strDefaultCulture);
			strDeptName = dr["strDeptName"].ToString();
			strUserName = dr["strUserName"].ToString();
			// The "d" format gives the short date pattern of the client's default culture; an
			// unknown culture name makes the CultureInfo constructor throw.
			strPostTime = Convert.ToDateTime(dr["dtePostTime"]).ToString("d", customCulture.DateTimeFormat);
			strViewCount = dr["intViewCount"].ToString();
			strPostContent = CmsFunction.ReplacePostPic(dr["strPostContent"].ToString());
			strAttachment = CmsFunction.GetAttachmentFiles(intPostId, 0, 99);
			
			//Flag for add comment permission
			IsAllowComment = CmsFunction.ValidActionPrivilege(User.Identity.Name, 2);

			//Comment List
			dtbCmsComment = CmsFunction.GetCmsCommentList(intPostId);
		}
		
		public void OnPost()
		{
			using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
	        {
				// Privilege code 2 is the same code OnGet uses for IsAllowComment; an empty
				// comment is ignored without any message.
				if (CmsFunction.ValidActionPrivilege(User.Identity.Name, 2) && !string.IsNullOrEmpty(strContent))
				{
					CmsFunction.AddComment(intPostId, User.Identity.Name, strContent);
				}
			}
			// Reloading through OnGet runs AddViewCount again, so each comment post also adds one
			// view.
			OnGet();
		}
    }
}
