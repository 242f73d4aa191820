/*
 * Empty authorized page model whose GET handler does nothing, so the page renders as is.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;

namespace FenraNia.Pages.flow.form.controls
{
	[Authorize]
	public class calcModel : PageModel
	{
		#region  OnGet
		public void OnGet()
		{
		}
		#endregion

	}
}
