/*
 * Deletes one news item on POST, using the id bound from "id" on GET or POST, and reports any
 * exception through strMessage for the page to show.
 */
using FenraNia;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Pages.office.mgmt.news
{
    [Authorize]
    public class deleteModel : PageModel
    {
        long _newsId;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intNewsId { get => _newsId; set => _newsId = value; }

        long _page;

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get => _page; set => _page = value; }

        public string strMessage = "";

        /// <summary>
        /// strMessage is cleared first, so a successful delete leaves it empty. Any exception's own
        /// message is stored behind a fixed prefix instead.
        /// </summary>
        public void OnPost()
        {
            try
            {
                strMessage = "";

                FenraNia.News.DeleteNews(intNewsId);
            }
            catch(Exception e)
            {
                strMessage = "Internal error - " + e.Message;
            }
        }
    }
}
