using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.VisualBasic;
using System.Dynamic;
using Microsoft.VisualBasic.FileIO;
using FenraNia.Code;
using System.Reflection.Metadata;
using Microsoft.Extensions.Configuration.UserSecrets;
using static System.Net.Mime.MediaTypeNames;
using System.Reflection.Emit;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Http.Features;
using System.Threading.Tasks.Dataflow;
using FenraNia.Movement;


namespace FenraNia.Pages.office.mgmt.cms.events
{
    /// <summary>
    /// This model takes no string localizer, unlike the other pages here.
    /// </summary>
    [Authorize]
    public class deleteModel : PageModel
    {
		/// <summary>
		/// Both id and pager bind from the query on GET. A missing or non-numeric value leaves 0.
		/// </summary>
		[BindProperty(Name = "id", SupportsGet = true)]
		public long intPostId { get; set; }
		[BindProperty(Name = "pager", SupportsGet = true)]
		public long intPage { get; set; }

		private long _postId;
		private long _page;

		public void OnGet()
		{
			
		}

    }//End of public class deleteModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.events
