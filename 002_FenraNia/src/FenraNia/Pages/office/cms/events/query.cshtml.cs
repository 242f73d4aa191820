/*
 * Search page for event posts. OnGet clears the filter fields and sets isPost to false, so the
 * view can tell a first visit from a search result. OnPost sets isPost, turns the two date strings
 * into a ParaDate and fetches matching rows from CmsFunction.GetPostStatistics under the "events"
 * category. Posts must carry an antiforgery token.
 */
using System;
using System.Data;
using FenraNia.Code;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using System.Transactions;
using Microsoft.Extensions.Localization;


namespace FenraNia.Pages.office.cms.events;

[ValidateAntiForgeryToken]
[Authorize]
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
			
			strPostTitle = "";
			strBeginTime = "";
			strEndTime = "";
	    }
	
		public void OnPost()
		{
			isPost = true;

			using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
	        {	
				ParaDate paraDate;

				// If either date is missing, the default ParaDate is used, so one date given alone
				// has no effect.
				if (string.IsNullOrEmpty(strBeginTime) || string.IsNullOrEmpty(strEndTime))
					{
					    paraDate = new ParaDate();
					}
					else
					{
						// DateTime.Parse uses the current culture and throws FormatException on
						// text it cannot read.
						paraDate = new ParaDate(DateTime.Parse(strBeginTime), DateTime.Parse(strEndTime));
					}
					string strPoster = User.Identity.Name;
					dtbCmsPost = CmsFunction.GetPostStatistics("events", strPoster, strPostTitle, paraDate);
					TotalItems = dtbCmsPost.Rows.Count;
			 }
		}
	
	    public string GetNew(string readers)
		{
			string strUserId = User.Identity.Name;
			return CmsFunction.CheckNewSign(readers, DateTime.Now, strUserId);
		}
}
