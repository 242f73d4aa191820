/*
 * Searches news by subject and creation-time range. OnGet only shows the empty form. OnPost builds
 * a parameterized condition, counts the matches and loads them into dtbNews. Any exception from
 * the checks or queries becomes strMessage, shown on the page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Runtime.CompilerServices;
using System.Web;
namespace FenraNia.Pages.office.mgmt.news
{
	/// <summary>
	/// The search criteria arrive by form post, so the anti-forgery token must come with them.
	/// </summary>
	[Authorize]
	[ValidateAntiForgeryToken]
	public class queryModel : PageModel
	{
		private readonly IStringLocalizer<queryModel> _stringLocalizer;
		public bool isPost;
		public long TotalItems;
		public System.Data.DataTable dtbNews;
		public string strMessage;
		public queryModel(IStringLocalizer<queryModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}
		[BindProperty]
		public string strSubject { get; set; }
		/// <summary>
		/// The time bounds stay raw strings here and are null on GET.
		/// </summary>
		[BindProperty]
		public string strBeginTime { get; set; }
		[BindProperty]
		public string strEndTime { get; set; }

		public void OnGet()
		{
		}

		public void OnPost()
		{
			isPost = true;
			strMessage = "";
			try
			{
				// The condition begins with AND so it can follow an existing WHERE clause; its
				// values go in as @0..@2 rather than being inlined.
				string strCondition = " AND [Subject] LIKE @0 AND [CreateTime]>=@1 AND [CreateTime]<=@2";
				// The subject is checked to at most 64 characters and wrapped in % for a contains
				// match; an empty subject matches any. Missing bounds widen to fixed far dates.
				// The end day D becomes "D 23:59:59", so items created late on D still match.
				object[] args = { "%" + new TextChecker().CheckText(strSubject, false, 64, "") + "%", string.IsNullOrEmpty(strBeginTime) ? "1976-06-06" : strBeginTime, (string.IsNullOrEmpty(strEndTime) ? "2999-12-31" : strEndTime) + " 23:59:59" };
				TotalItems = FenraNia.News.GetNewsCount(strCondition, args);
				// The same condition and args are used for the count, so TotalItems matches the
				// listed rows.
				dtbNews = FenraNia.News.GetNewsList(0, 0, strCondition, args);
			}
			catch (Exception ex)
			{
				strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
			}
		}
	}
}
