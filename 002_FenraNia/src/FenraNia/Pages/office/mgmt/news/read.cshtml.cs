/*
 * Shows one news item with its attachment, view count and comment list, and on post adds a comment
 * before showing the item again. OnGet and OnPost both end in LoadNews, which fills the public
 * fields and the comment table that the page renders. Each read in LoadNews uses the bound id, and
 * the name lookups also use the login's language from Global. Any failure while loading becomes
 * strMessage instead of an error page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Runtime.CompilerServices;
namespace FenraNia.Pages.office.mgmt.news
{
	[ValidateAntiForgeryToken]
	[Authorize]
	public class readModel : PageModel
	{
		private readonly IStringLocalizer<readModel> _stringLocalizer;
		public string strSubject;
		public string strDeptName;
		public string strUserName;
		public string strSendTime;
		public string strViewCount;
		public string strNewsContent;
		public string strAttachment;
		public long TotalItems;
		public System.Data.DataTable dtbNewsComment;
		public string strMessage;
		public readModel(IStringLocalizer<readModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}
		/// <summary>
		/// The id is bound on GET, so a plain link opens the item. A missing id gives 0.
		/// </summary>
		[BindProperty(Name="id", SupportsGet=true)]
		public long intNewsId { get; set; }
		/// <summary>
		/// This field binds on POST only.
		/// </summary>
		[BindProperty]
		public string strContent { get; set; }

		public void OnGet()
		{
			LoadNews();
		}

		public void OnPost()
		{
			// Blank or whitespace-only text adds nothing but the page still reloads; other text
			// passes through TextChecker with a 2000 limit before it is stored for the login user.
			if (!string.IsNullOrWhiteSpace(strContent))
				FenraNia.News.AddNewsComment(intNewsId, 0, Global.strLoginUserId, new TextChecker().CheckText(strContent, false, 2000, ""));
			LoadNews();
		}

		void LoadNews()
		{
			strMessage = "";
			try
			{
				strSubject = FenraNia.News.GetNewsSubject(intNewsId);
				strDeptName = FenraNia.Dept.GetDeptName(FenraNia.News.GetNewsDeptId(intNewsId), Global.strLoginLanguageId);
				strUserName = FenraNia.User.GetUserName(FenraNia.News.GetNewsPublishId(intNewsId), Global.strLoginLanguageId);
				strSendTime = Global.GetShortDateString(FenraNia.News.GetNewsCreateTime(intNewsId));
				strViewCount = _stringLocalizer["ViewCountText"].ToString().Replace("[TEXT]", FenraNia.News.GetNewsHits(intNewsId));
				strNewsContent = FenraNia.News.GetNewsContent(intNewsId);
				strAttachment = FenraNia.Common.DisplayAttachment(FenraNia.News.GetNewsAttachment(intNewsId), _stringLocalizer["Read the attached file."], Global.enumAttachmentCSS.attachment, true);
				// Only comments whose CommentId is 0 are listed, the same 0 that OnPost passes as
				// the second argument when it adds one.
				dtbNewsComment = FenraNia.News.GetNewsCommentList(intNewsId, Global.strLoginLanguageId, 0, 0, " AND [CommentId]=0");
				TotalItems = dtbNewsComment.Rows.Count;
			}
			catch (Exception ex)
			{
				// Fields filled before the failing call keep their values.
				strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
			}
		}
	}
}
