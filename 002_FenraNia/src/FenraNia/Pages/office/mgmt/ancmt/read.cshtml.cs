/*
 * Shows one announcement with its comments and takes new comments. OnGet marks the user as a
 * reader through Read, adds one to the view count, fills the display fields and loads the
 * comments. OnPost stores a comment and then runs OnGet again, while OnPostDeleteReply removes one
 * comment and redirects back. Read takes the context from its caller, so the reader update and the
 * view count change the same tracked entity.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;
using Brasator.FenraNia.Data;

namespace FenraNia.Pages.office.mgmt.ancmt
{
	[Authorize]
	[ValidateAntiForgeryToken]
	public class readModel : PageModel
	{
		private readonly IStringLocalizer<readModel> _stringLocalizer;

		private long _userId;

		[BindProperty(Name="id", SupportsGet = true)]
		public long intAnnouncementId
		{
			get;
			set;
		}

		private string _userName;

		public string strSubject;

		public string strDeptName;

		public string strUserName;

		public string strSendTime;

		public string strViewCount;

		public string strReadCount;

		public string strAnnouncementContent;

		public string strAttachment;

		[BindProperty]
		public string strContent
		{
			get;
			set;
		}

		public long TotalItems;
		public DataTable dtbAnnouncementComment;

		public string strMessage;

		public readModel(IStringLocalizer<readModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		/// <summary>Shows the announcement and its comments: one more view, and the user is among its readers.</summary>
		public void OnGet()
		{
			strMessage = "";
			try
			{
				var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
				_userId = Convert.ToInt64(Global.strLoginUserId);
				announcement clsAnnouncement = Read(dbContext, intAnnouncementId, _userId.ToString());
				if (clsAnnouncement == null)
				{
					strMessage = _stringLocalizer["notexists"];
					return;
				}
				// Read already saved the reader list; this second SaveChanges stores the extra
				// view.
				clsAnnouncement.Views++;
				dbContext.SaveChanges();

				strSubject = clsAnnouncement.Subject;
				strDeptName = FenraNia.Dept.GetDeptName(Convert.ToInt64(clsAnnouncement.DepartmentId), Global.strLoginLanguageId);
				strUserName = FenraNia.User.GetUserName(clsAnnouncement.PublisherId, Global.strLoginLanguageId);
				strSendTime = Global.GetShortDateString(clsAnnouncement.CreateTime);
				strViewCount = _stringLocalizer["Views"] + ": " + clsAnnouncement.Views;
				strReadCount = _stringLocalizer["Read by"] + ": " + GetCount(clsAnnouncement.Readers);
				strAnnouncementContent = clsAnnouncement.Richtext;
				strAttachment = FenraNia.Common.DisplayAttachment(clsAnnouncement.Attachment, _stringLocalizer["Read the attached file."], Global.enumAttachmentCSS.attachment, true);

				// LEFT JOIN keeps comments whose user row is gone, with a null UserName. Ordering
				// by Id as well keeps comments with the same CreateTime in insert order.
				dtbAnnouncementComment = FenraNia.Code.SqlDb.Query("SELECT c.Id, c.UserId, u.Name AS UserName, c.Content, c.CreateTime FROM announcement_comments c LEFT JOIN users u ON u.UserId = c.UserId WHERE c.AnnouncementId = @0 ORDER BY c.CreateTime, c.Id", intAnnouncementId);
				TotalItems = dtbAnnouncementComment.Rows.Count;
			}
			catch (Exception ex)
			{
				strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
			}
		}

		/// <summary>The announcement, with strUserId now among its readers; null when there is none.</summary>
		public static announcement Read(HRMDbContext dbContext, long intAnnouncementId, string strUserId)
		{
			// AnnouncementId is compared as a string, so the numeric id is converted before the
			// query.
			var clsAnnouncement = dbContext.announcements.Where(x => x.AnnouncementId == intAnnouncementId.ToString()).ToList();
			if (clsAnnouncement.Count == 0)
				return null;
			if (!clsAnnouncement[0].Readers.Split(',').Contains(strUserId))
				clsAnnouncement[0].Readers = (clsAnnouncement[0].Readers + "," + strUserId).TrimStart(',');
			dbContext.SaveChanges();
			return clsAnnouncement[0];
		}

		public void OnPostDeleteReply()
		{
			// Matching AnnouncementId as well means a reply id that belongs to another
			// announcement deletes nothing.
			FenraNia.Code.SqlDb.Execute("DELETE FROM announcement_comments WHERE Id = @0 AND AnnouncementId = @1", Convert.ToInt64(Request.Query["reply_id"].ToString()), intAnnouncementId);
			Response.Redirect("read?id=" + intAnnouncementId);
		}

		/// <summary>Keeps strContent as a comment, then shows the announcement again.</summary>
		public void OnPost()
		{
			// Blank comments are skipped; others pass through TextChecker with a limit of 2000
			// before the insert. Because OnGet runs afterwards, posting a comment also adds a
			// view.
			if (!string.IsNullOrWhiteSpace(strContent))
				FenraNia.Code.SqlDb.Execute("INSERT INTO announcement_comments (AnnouncementId, UserId, Content, CreateTime) VALUES (@0, @1, @2, NOW())", intAnnouncementId, Global.strLoginUserId, new TextChecker().CheckText(strContent, false, 2000, ""));
			OnGet();
		}

		public string GetCount(string readers)
		{
			return readers.Split(',', StringSplitOptions.RemoveEmptyEntries).Length.ToString();
		}
	}
}
