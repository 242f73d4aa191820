/*
 * Deletes the meeting named by the bound id on POST and redirects the browser to the meeting list
 * at the page it came from.
 */
using System.Dynamic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Code;

namespace FenraNia.Pages.office.mgmt.meeting.mgmt
{
    [Authorize]
    public class deleteModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId { get; set; }
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; } = 0;

        public void OnPost()
        {
            cMeetingMgmt objMeeting = new cMeetingMgmt();
            objMeeting.meeting_id = intMeetingId;
            objMeeting.deleteMeetingMgmt();
            // The pager value is passed through unchanged, e.g. pager 3 redirects to
            // ./index?pager=3.
            Response.Redirect("./index?pager=" + intPage);
        }
    }
}
