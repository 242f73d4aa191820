/*
 * Deletes one events post when a department manager sends a POST, along with its comments,
 * replies, attachment rows, view records and attachment folders, then sends the browser back to
 * the list page it came from. The session must hold a user id and the manager flag "Y". If it does
 * not, or if no post has the id, the handler returns without a redirect and the page renders. All
 * row removals are written by one SaveChanges, and the post's own folder is removed only after
 * that save returns.
 */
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
using Brasator.FenraNia.Data;


namespace FenraNia.Pages.office.mgmt.cms.events
{
    [Authorize]
    public class deleteModel : PageModel
    {
		/// <summary>
		/// Both id and pager bind from the query, on the post too. A missing or non-numeric value leaves 0.
		/// </summary>
		[BindProperty(Name = "id", SupportsGet = true)]
		public long intPostId { get; set; }
		[BindProperty(Name = "pager", SupportsGet = true)]
		public long intPage { get; set; }

		private long _postId;
		private long _page;

		public void OnPost()
		{
			var session = new FenraNia.Code.SessionService(this.HttpContext);
			if ((session.GetString("strUserId") ?? "") == "" || session.GetString("strUserIsDepartmentManager") != "Y")
			{
				return;
			}

			// An id of 0, as left by a missing query value, matches no post, so the handler stops
			// at the count check below.
			_postId = intPostId;
			_page = intPage;
			var dbContext = new HRMDbContext(FenraNia.Code.SQLConn.HRMDbContext());
			var clsCmsPost = dbContext.cmsPosts.Where(x => x.CmsPostId == _postId).ToList();
			if (clsCmsPost.Count == 0)
			{
				return;
			}

			// The post goes with its comments, their replies, its files and their folders.
			var fileService = new FileService(new AppSettings());
			foreach (var comment in dbContext.cmsComments.Where(x => x.CmsPostId == _postId).ToList())
			{
				// Each reply's folder leaves the disk at once, while its row is only marked for
				// removal until SaveChanges below.
				foreach (var reply in dbContext.cmsReplies.Where(x => x.CmsCommentId == comment.CmsCommentId).ToList())
				{
					DeleteFolder(fileService.GetAttachPath(reply.CmsReplyId, "", "cmsReplies"));
					dbContext.cmsReplies.Remove(reply);
				}
				dbContext.cmsComments.Remove(comment);
			}
			dbContext.cmsAttachments.RemoveRange(dbContext.cmsAttachments.Where(x => x.CmsPostId == _postId).ToList());
			dbContext.cmsViewRecords.RemoveRange(dbContext.cmsViewRecords.Where(x => x.CmsPostId == _postId).ToList());
			dbContext.cmsPosts.Remove(clsCmsPost[0]);
			dbContext.SaveChanges();
			// Runs after SaveChanges, so an exception in the save leaves the post's files on disk.
			DeleteFolder(fileService.GetAttachPath(0, "", "cmsPosts", _postId));

			Response.Redirect("index?pager=" + _page);
		}

		/// <summary>
		/// Removes the folder with everything under it. A missing folder is no error, so posts or
		/// replies that never had files pass through.
		/// </summary>
		static void DeleteFolder(string strPath)
		{
			if (System.IO.Directory.Exists(strPath))
			{
				System.IO.Directory.Delete(strPath, true);
			}
		}

    }//End of public class deleteModel : PageModel
}//End of namespace FenraNia.Pages.office.mgmt.cms.events
