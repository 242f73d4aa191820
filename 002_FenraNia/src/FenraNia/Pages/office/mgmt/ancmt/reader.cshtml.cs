/*
 * Reports, department by department, which addressees of an announcement have read it. OnGet loads
 * the announcement's readers, addressee ids and addressee type into fields and counts the
 * addressed users. childDepartment then walks the department tree from the root, appending one
 * list item per department to sbDeptList and adding to intReadNum and intUnReadNum.
 * childDepartment relies on those fields being set first.
 */
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Text.Encodings.Web;
using Microsoft.Extensions.Localization;
using System.Data;
using Brasator.FenraNia.Data;

namespace FenraNia.Pages.office.mgmt.ancmt
{
	[Authorize]
	public class readerModel : PageModel
	{
		private readonly IStringLocalizer<readerModel> _stringLocalizer;

		private long _userId;

		[BindProperty(Name="id", SupportsGet = true)]
		public long intAnnouncementId
		{
			get;
			set;
		}

		public string strTitle;

		public string strSubject;

		public string strUserName;

		public string strSendTime;

		private string strClassName;

		public StringBuilder sbDeptList;

		private string reader;
		protected string strTemp;
		public int intReadNum;

		public int intUnReadNum;
		public int intTotalNum;
		public string strDeptList;
		public string strMessage;

		public readerModel(IStringLocalizer<readerModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		private string[] _toIds;
		private string _toTypeCode;

		/// <summary>Who of the announcement's addressees read it and who did not, department by department.</summary>
		public void OnGet()
		{
			strMessage = "";
			try
			{
				var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
				var clsAnnouncement = dbContext.announcements.Where(x => x.AnnouncementId == intAnnouncementId.ToString()).ToList();
				if (clsAnnouncement.Count == 0)
				{
					strMessage = _stringLocalizer["notexists"];
					return;
				}
				strTitle = _stringLocalizer["Readers"];
				strSubject = clsAnnouncement[0].Subject;
				strUserName = FenraNia.User.GetUserName(clsAnnouncement[0].PublisherId, Global.strLoginLanguageId);
				strSendTime = Global.GetShortDateString(clsAnnouncement[0].CreateTime);
				reader = clsAnnouncement[0].Readers;
				// ToTypeCode 'U' means ToId lists user ids; any other code means it lists
				// department ids.
				_toIds = clsAnnouncement[0].ToId.Split(',');
				_toTypeCode = clsAnnouncement[0].ToTypeCode;

				// Applies the same rule in SQL. With ids '4,9' and a department code, users whose
				// own department is 4 or 9 are counted, but users of their sub-departments are
				// not.
				intTotalNum = Convert.ToInt32(FenraNia.Code.SqlDb.Scalar("SELECT COUNT(*) FROM users WHERE FIND_IN_SET(CASE WHEN @0 = 'U' THEN UserId ELSE DepartmentId END, @1)", _toTypeCode, clsAnnouncement[0].ToId));
				sbDeptList = new StringBuilder();
				childDepartment(0, "");
				strDeptList = sbDeptList.ToString();
			}
			catch (Exception ex)
			{
				strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
			}
		}

		/// <summary>
		/// Recursion is depth-first over ParentId, starting at 0. The parameter strTemp, not the
		/// field of that name, carries the indent: '' for top departments, '- ' below them and '- -
		/// ' further down.
		/// </summary>
		private void childDepartment(int deptId, string strTemp)
		{
			foreach (DataRow dr in FenraNia.Code.SqlDb.Query("SELECT DepartmentId, Name FROM departments WHERE ParentId = @0 ORDER BY DepartmentId", deptId).Rows)
			{
				int treeDeptId = Convert.ToInt32(dr["DepartmentId"]);
				List<string> lstRead = new List<string>();
				List<string> lstUnRead = new List<string>();
				foreach (DataRow drUser in FenraNia.Code.SqlDb.Query("SELECT UserId, Name FROM users WHERE DepartmentId = @0 ORDER BY UserId", treeDeptId).Rows)
				{
					// Users who are not addressed are skipped. The rest go to read or unread by
					// whether their id is a whole entry in the reader list.
					if (!_toIds.Contains(_toTypeCode == "U" ? drUser["UserId"].ToString() : treeDeptId.ToString()))
						continue;
					(reader.Split(',').Contains(drUser["UserId"].ToString()) ? lstRead : lstUnRead).Add(HtmlEncoder.Default.Encode(drUser["Name"].ToString()));
				}
				intReadNum += lstRead.Count;
				intUnReadNum += lstUnRead.Count;
				// Names are HTML-encoded because they are joined into raw markup. A department
				// with no addressees still gets a line with empty lists.
				sbDeptList.Append("<li>" + strTemp + HtmlEncoder.Default.Encode(dr["Name"].ToString()) + ": " + _stringLocalizer["Read"] + " " + string.Join(", ", lstRead) + "; " + _stringLocalizer["Unread"] + " " + string.Join(", ", lstUnRead) + "</li>");
				childDepartment(treeDeptId, strTemp + "- ");
			}
		}
	}
}
