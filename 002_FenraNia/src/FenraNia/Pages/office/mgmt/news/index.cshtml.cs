/*
 * Lists news for the management area one page at a time, with a total count that feeds the pager.
 * A load failure becomes a message on the page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Runtime.CompilerServices;
namespace FenraNia.Pages.office.mgmt.news
{
	[Authorize]
	public class indexModel : PageModel
	{
		private readonly IStringLocalizer<indexModel> _stringLocalizer;
		public long TotalItems;
		public int PageSize;
		public string strPager;
		public System.Data.DataTable dtbNews;
		public string strMessage;
		public indexModel(IStringLocalizer<indexModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}
		[BindProperty(Name="pager", SupportsGet=true)]
		public long CurrentPage { get; set; }
		public long TotalPages { get; }

		public void OnGet()
		{
			strMessage = "";
			try
			{
				PageSize = Global.intDefaultPageSize;
				TotalItems = FenraNia.News.GetNewsCount("");
				dtbNews = FenraNia.News.GetNewsList(CurrentPage, PageSize, "");
				// The pager is given at least page 1, while GetNewsList receives CurrentPage as
				// bound, so an absent pager value reaches it as 0.
				strPager = Global.MakePagination("office/mgmt/news/index", (int)Math.Max(CurrentPage, 1), PageSize, 50, TotalItems, "[tag:id]", "30", "", -1);
			}
			catch (Exception ex)
			{
				strMessage = Global.CompriseLoadErrorMessage(_stringLocalizer, ex);
			}
		}
	}
}
