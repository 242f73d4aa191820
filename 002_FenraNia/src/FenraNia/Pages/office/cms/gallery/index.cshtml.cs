/*
 * Lists gallery posts one page at a time for members of the gallery or administrator groups;
 * anyone else is redirected to the denied page. OnGet re-reads PageSize and asks
 * CmsFunction.GetRecentGalleryList for the current page. The total row count comes back through
 * the ref argument addQueryRows into TotalItems, and TotalPages and the pager markup follow from
 * it.
 */
using System;
using System.Data;
using FenraNia.Code;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using System.Transactions;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.cms.gallery;

[Authorize]
public class indexModel : PageModel
{
	private readonly IStringLocalizer<indexModel> _stringLocalizer;
	
	public indexModel(IStringLocalizer<indexModel> stringLocalizer)
	{
		_stringLocalizer = stringLocalizer;
	}

	/// <summary>
	/// Receives the total count through the ref argument of GetRecentGalleryList; its value before
	/// the call is 0.
	/// </summary>
	private long addQueryRows = 0;
   
    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; } = 1;
    
    public long TotalItems = 0;
    
    public int PageSize = Convert.ToInt32(CmsFunction.FetchSysPara("CMS", "GalleryPageDataQty"));
    
    public string strPager = "";
    public DataTable dtbCmsPost;
    public string strMessage = "";
    
    public long TotalPages => PageSize > 0 ? (int)Math.Ceiling(TotalItems / (decimal)PageSize) : 0;
    
    public void OnGet()
    {
		using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
	 	{
			// A user passes if any one of the four groups matches.
			if (!SysPara.ValidGroupMember("gallery_admin") && !SysPara.ValidGroupMember("gallery_upload") && !SysPara.ValidGroupMember("gallery_member") && !SysPara.ValidGroupMember("administrator"))
			{
				Response.Redirect(ConfigSettings.ApplicationPath + "denied");
				// Returning here leaves dtbCmsPost null and strPager empty.
				return;
			}

			var request = HttpContext.Request;

			// Read again on each GET, overwriting the value set at construction; a null value
			// becomes 0, which makes TotalPages 0.
			PageSize = Convert.ToInt32(CmsFunction.FetchSysPara("CMS", "GalleryPageDataQty"));

			ParaDate paraDate = new ParaDate(DateTime.Now, DateTime.Now);

			//分页
			string strRecentUrl = WebFlow.ExtractUrl(request) + "pager={0}";
			string strPoster = User.Identity.Name;
			dtbCmsPost = CmsFunction.GetRecentGalleryList(strPoster, PageSize, CurrentPage, paraDate, ref addQueryRows);

			// Here the query does the paging: the table holds one page, while TotalItems is the
			// full count from addQueryRows. For example, 45 rows at a page size of 20 gives 3
			// pages.
			TotalItems = addQueryRows;
			strPager = Pager.CreateDefault().GetPagerHtml(CurrentPage, TotalPages, strRecentUrl, Pager.enumType.Page4);
		}
	}

	public string GetNew(string readers)
	{
		string strUserId = User.Identity.Name;
		return CmsFunction.CheckNewSign(readers, DateTime.Now, strUserId);
	}

	public string DisplayGalleryThumbnail(string postId, string attachmentId, string homePicture)
	{
		return CmsFunction.GetGalleryPreview(postId, attachmentId, homePicture);
	}
}
