/*
 * Gallery search page with the same group gate as the gallery list, checked on both GET and POST.
 * OnGet clears the filters. OnPost turns the date strings into a ParaDate, loads matching gallery
 * rows through CmsFunction.GetGalleryStatistics and counts them into TotalItems. isPost lets the
 * view tell a search result from a first visit, and posts must carry an antiforgery token.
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
[ValidateAntiForgeryToken]
public class queryModel : PageModel
{
	private readonly IStringLocalizer<queryModel> _stringLocalizer;
	
	public queryModel(IStringLocalizer<queryModel> stringLocalizer)
	{
		_stringLocalizer = stringLocalizer;
	}

	[BindProperty]
    public string strPostTitle { get; set; }
	
	[BindProperty]
    public string strBeginTime { get; set; }
	
	[BindProperty]
    public string strEndTime { get; set; }

	public bool isPost = false;
    
    public long TotalItems = 0;
    public DataTable dtbCmsPost;

    public string strMessage = "";
     
    public void OnGet()
	{
		isPost = false;

		using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
	 	{
			if (!SysPara.ValidGroupMember("gallery_admin") && !SysPara.ValidGroupMember("gallery_upload") && !SysPara.ValidGroupMember("gallery_member") && !SysPara.ValidGroupMember("administrator"))
			{
				// Users outside all four groups are redirected, and nothing after this runs for
				// them.
				Response.Redirect(ConfigSettings.ApplicationPath + "denied");
				return;
			}

			strPostTitle = "";
			strBeginTime = "";
			strEndTime = "";
		}
    }

	public void OnPost()
	{
		isPost = true;

		using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
	 	{
			// The check is repeated here because the post handler can be reached without the GET.
			if (!SysPara.ValidGroupMember("gallery_admin") && !SysPara.ValidGroupMember("gallery_upload") && !SysPara.ValidGroupMember("gallery_member") && !SysPara.ValidGroupMember("administrator"))
			{
				Response.Redirect(ConfigSettings.ApplicationPath + "denied");
				return;
			}

			ParaDate paraDate = new ParaDate(DateTime.Now, DateTime.Now);

			// Unlike the events search, a missing date here gives a range from now to now rather
			// than a default ParaDate; the value set just above is simply rebuilt.
			if (string.IsNullOrEmpty(strBeginTime) || string.IsNullOrEmpty(strEndTime))
			{
				paraDate = new ParaDate(DateTime.Now, DateTime.Now);
			}
			else
			{
				// Parsed with the current culture; text it cannot read throws FormatException.
				paraDate = new ParaDate(DateTime.Parse(strBeginTime), DateTime.Parse(strEndTime));
			}

			string strPoster = User.Identity.Name;

			dtbCmsPost = CmsFunction.GetGalleryStatistics(strPoster, strPostTitle, paraDate);

			TotalItems = dtbCmsPost.Rows.Count;
		}
	}
	
	public string GetNew(string readers)
	{
		string strUserId = User.Identity.Name;
		return CmsFunction.CheckNewSign(readers, DateTime.Now, strUserId);
	}

	/// <summary>
	/// Passes the three values unchanged to CmsFunction.GetGalleryPreview and returns its string.
	/// </summary>
	public string DisplayGalleryThumbnail(string postId, string attachmentId, string homePicture)
	{
		return CmsFunction.GetGalleryPreview(postId, attachmentId, homePicture);
	}
}
