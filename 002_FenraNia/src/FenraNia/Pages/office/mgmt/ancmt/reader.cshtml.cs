using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Text.Encodings.Web;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.mgmt.ancmt
{
	[Authorize]
	public class readerModel : PageModel
	{
		private readonly IStringLocalizer<readerModel> _stringLocalizer;

		private long _userId;

		/// <summary>
		/// "id" binds from the query string; a missing or non-numeric value leaves it at 0.
		/// </summary>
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
		/// <summary>
		/// childDepartment's parameter of the same name hides this field inside that method.
		/// </summary>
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

		public void OnGet()
		{
		}

		/// <summary>
		/// Here strTemp is the parameter, not the protected field.
		/// </summary>
		private void childDepartment(int deptId, string strTemp)
		{
		}
	}
}
