using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace FenraNia.Pages.office.mgmt.ancmt
{
	[Authorize]
	[ValidateAntiForgeryToken]
	public class newModel : PageModel
	{
		private readonly IStringLocalizer<newModel> _stringLocalizer;

		private string _userId;

		/// <summary>
		/// BindProperty without SupportsGet binds only on POST, so OnGet sees null here.
		/// </summary>
		[BindProperty]
		public string ToId
		{
			get;
			set;
		}

		[BindProperty]
		public string ToUser
		{
			get;
			set;
		}

		[BindProperty]
		public bool isImportant
		{
			get;
			set;
		}

		[BindProperty]
		public string strSubject
		{
			get;
			set;
		}

		[BindProperty]
		public string strBeginDate
		{
			get;
			set;
		}

		[BindProperty]
		public string strEndDate
		{
			get;
			set;
		}

		[BindProperty]
		public string strAnnouncementContent
		{
			get;
			set;
		}

		private string _deptId;

		private bool _isAdmin;

		private string _userName;

		private string _attachmentIds;

		private string _attachmentNames;

		private string _storageType;

		private string _uploadPath;

		/// <summary>
		/// Plain public fields are never bound from the request and keep whatever the handler
		/// assigns.
		/// </summary>
		public long intMaxFileSize;

		public string strAttachMaxSize;

		/// <summary>
		/// Round-trips with the form and is null on GET.
		/// </summary>
		[BindProperty]
		public string strTempGuid
		{
			get;
			set;
		}

		public bool isPost;

		public string strMessage;

		public string strStorageError;

		public newModel(IStringLocalizer<newModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		public void OnGet()
		{
		}

		public void OnPost()
		{
		}
	}
}
