/*
 * Searches announcements on POST by subject text and an optional creation-date range, counting and
 * then fetching the matches with one shared condition. GET only shows the empty form. The helpers
 * render reader counts, the new-mark and names for each row.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.mgmt.ancmt
{
	[Authorize]
	[ValidateAntiForgeryToken]
	public class queryModel : PageModel
	{
		private readonly IStringLocalizer<queryModel> _stringLocalizer;

		private string _userId;

		[BindProperty]
		public string strSubject
		{
			get;
			set;
		}

		private string _deptId;

		[BindProperty]
		public string strBeginTime
		{
			get;
			set;
		}

		[BindProperty]
		public string strEndTime
		{
			get;
			set;
		}

		public bool isPost;
		private string _userName;
		public long TotalItems;
		public DataTable dtbAnnouncement;
		public string strMessage;

		public queryModel(IStringLocalizer<queryModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		public void OnGet()
		{
		}

		/// <summary>The announcements whose subject holds strSubject, published from strBeginTime to strEndTime (either may be empty).</summary>
		public void OnPost()
		{
			isPost = true;
			strMessage = "";
			try
			{
				_userId = Global.strLoginUserId;
				// Date clauses appear only when their field is filled, yet args always holds three
				// values, so @1 and @2 keep their positions and an unused one is never referenced.
				// The end bound is the day after strEndTime, so rows created at any time on the
				// end day itself are kept.
				string strCondition = " WHERE Subject LIKE @0" + (string.IsNullOrEmpty(strBeginTime) ? "" : " AND CreateTime >= @1") + (string.IsNullOrEmpty(strEndTime) ? "" : " AND CreateTime < DATE_ADD(@2, INTERVAL 1 DAY)");
				// With no subject the pattern is '%%', which matches every subject.
				object[] args = { "%" + (strSubject ?? "") + "%", strBeginTime, strEndTime };
				// Count and rows use the same condition and arguments, so TotalItems matches the
				// table's row count.
				TotalItems = Convert.ToInt64(FenraNia.Code.SqlDb.Scalar("SELECT COUNT(*) FROM announcements" + strCondition, args));
				dtbAnnouncement = FenraNia.Code.SqlDb.Query("SELECT * FROM announcements" + strCondition + " ORDER BY CreateTime DESC, AnnouncementId DESC", args);
			}
			catch (Exception ex)
			{
				strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
			}
		}

		public string GetCount(string readers)
		{
			return readers.Split(',', StringSplitOptions.RemoveEmptyEntries).Length.ToString();
		}

		/// <summary>The new-mark when the signed-in user is not among its readers.</summary>
		public string GetNew(string readers)
		{
			// _userId is set only in OnPost. Entries are matched whole, so user 7 is not taken as
			// a reader of '17,27'.
			return readers.Split(',').Contains(_userId) ? "" : "<img src=\"" + Global.strImagePath + "new.gif\" alt=\"new\" />";
		}

		public string GetUserNames(string userIds)
		{
			return FenraNia.User.GetUserNames(userIds);
		}

		public string GetDeptNames(string deptIds)
		{
			return FenraNia.Dept.GetDeptNames(deptIds);
		}

		public string DisplayAttachment(string attachmentId)
		{
			return FenraNia.Common.DisplayAttachment(attachmentId);
		}
	}
}
