/*
 * Shows one email to the signed-in user with previous and next buttons, then marks it read. OnGet
 * finds the email's position among the user's fl_email_user rows by counting rows with a smaller
 * emailUserId. That offset is used to probe for neighbours with ItemGetNext and ItemGetPrev.
 * ItemGetItem turns the neighbour offsets into ids for the HTML buttons in strBeforeNext. Without
 * an id it starts from the first row of ItemGetTotalItems. The full record loads last, and
 * readEmail is called with whatever id is current by then.
 */
using Brasator.FenraNia.Office;
using Brasator.FenraNia.Admin;
using Brasator.Framework;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.email
{
    [Authorize]
    public class itemModel : PageModel
    {
        private readonly IStringLocalizer<itemModel> _stringLocalizer;
        public itemModel(IStringLocalizer<itemModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        private long intUserId = BasePage.CurrentUser.UserId;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intEmailId { get; set; }
        public string strBeforeNext;
        public string strReadFlag;
        public string strTitle;
        public string strSubject;
        public string strToName;
        public string strSendTime;
        public string strEmailContent;
        public string strAttachment;
        public bool isAllowForward = false;

        public void OnGet()
        {
            EmailManager emgr = new EmailManager();
            string strGroupId = BasePage.CurrentUser.GroupId;

            string strOffset;

            long lngOffset;
            long lngNextOffset;
            long lngBefOffset;
            string strNextId;
            string strBefId;

            DataTable dtbEmail;
            string strSQLQuery;


            lngOffset = 0;
            // An id of 0 means none was given. The offset counts this user's rows whose
            // emailUserId is below the id, so the lowest row sits at offset 0.
            if (intEmailId != 0)
            {
                strSQLQuery = "SELECT count(*) FROM fl_email_user where emailUserId<@0 and userId=@1";
                lngOffset = ORDB.ExecuteScalarForLong(strSQLQuery, intEmailId, intUserId);

                // Title, recipient and read flag are taken here from ItemGetTotalItems. They are
                // replaced below if ItemGetItems returns the email itself.
                dtbEmail = emgr.ItemGetTotalItems(strGroupId, intUserId);
                if (dtbEmail.Rows.Count > 0)
                {
                    strTitle = dtbEmail.Rows[0]["title"].ToString();
                    strToName = dtbEmail.Rows[0]["toName"].ToString();
                    strReadFlag = dtbEmail.Rows[0]["readFlag"].ToString();
                }
            }
            else
            {
                // With no id, the first row's emailId becomes the current id, and its offset is
                // counted the same way. An empty result leaves the offset at 0 and the id at 0.
                dtbEmail = emgr.ItemGetTotalItems(strGroupId, intUserId);
                if (dtbEmail.Rows.Count > 0)
                {
                    intEmailId = long.Parse(dtbEmail.Rows[0]["emailId"].ToString());
                    strReadFlag = dtbEmail.Rows[0]["readFlag"].ToString();
                    strTitle = dtbEmail.Rows[0]["title"].ToString();
                    strToName = dtbEmail.Rows[0]["toName"].ToString();
                    strSQLQuery = "SELECT count(*) FROM fl_email_user where emailUserId<@0 and userId=@1";
                    lngOffset = ORDB.ExecuteScalarForLong(strSQLQuery, intEmailId, intUserId);
                }
            }

            strOffset = lngOffset.ToString();

            // Neighbour offsets start one step either side. When a probe finds no row, that offset
            // is set back to the current one, which the button code reads as "no neighbour".
            lngNextOffset = lngOffset + 1;
            lngBefOffset = lngOffset - 1;

            dtbEmail = emgr.ItemGetNext(strGroupId, intUserId, lngOffset);
            if (dtbEmail.Rows.Count == 0)
            {
                lngNextOffset = lngOffset;
            }
            dtbEmail = emgr.ItemGetPrev(strGroupId, intUserId, lngBefOffset);
            if (dtbEmail.Rows.Count == 0)
            {
                lngBefOffset = lngOffset;
            }

            strNextId = emgr.ItemGetItem(strGroupId, intUserId, lngNextOffset);
            strBefId = emgr.ItemGetItem(strGroupId, intUserId, lngBefOffset);
            // The previous button is disabled only at offset 0, found by comparing the offset's
            // text with "0". Otherwise it links to the id found at the previous offset.
            if (strOffset == 0.ToString())
            {
                strBeforeNext = "<span class=\"disable_button_normal\"><img src=\"/images/page_left.png\" width=\"12\" height=\"12\"> " + _stringLocalizer["PageText0031"] + "</span>";
            }
            else
            {
                strBeforeNext = "<a href=\"" + FileManager.RootUrl + "office/email/item/?id=" + strBefId + "\"><span class=\"normal_button_normal\"><img src=\"/images/page_left.png\" width=\"12\" height=\"12\"> " + _stringLocalizer["PageText0031"] + "</span></a>";
            }
            // The next button is disabled when the next offset was reset to the current one,
            // meaning the probe found no later row.
            if (lngNextOffset == lngOffset)
            {
                strBeforeNext = strBeforeNext + " <span class=\"disable_button_normal\">" + _stringLocalizer["PageText0032"] + " <img src=\"/images/page_right.png\" width=\"12\" height=\"12\"></span>";
            }
            else
            {
                strBeforeNext = strBeforeNext + " <a href=\"" + FileManager.RootUrl + "office/email/item/?id=" + strNextId + "\"><span class=\"normal_button_normal\">" + _stringLocalizer["PageText0032"] + " <img src=\"/images/page_right.png\" width=\"12\" height=\"12\"></span></a>";
            }

            // The email's own row overwrites the fields set above. Forwarding is allowed only when
            // the signed-in user is that row's senderId.
            dtbEmail = emgr.ItemGetItems(strGroupId, intUserId, intEmailId);
            if (dtbEmail.Rows.Count > 0)
            {
                intEmailId = long.Parse(dtbEmail.Rows[0]["emailId"].ToString());
                strReadFlag = dtbEmail.Rows[0]["readFlag"].ToString();
                strTitle = dtbEmail.Rows[0]["title"].ToString();
                strSubject = dtbEmail.Rows[0]["subject"].ToString();
                strToName = dtbEmail.Rows[0]["toName"].ToString();
                strSendTime = dtbEmail.Rows[0]["sendTime"].ToString();
                strEmailContent = dtbEmail.Rows[0]["emailContent"].ToString();
                strAttachment = dtbEmail.Rows[0]["attachment"].ToString();

                if (intUserId == long.Parse(dtbEmail.Rows[0]["senderId"].ToString()))
                {
                    isAllowForward = true;
                }
            }

            // This runs even when no row was found, using the id as it stands at this point.
            emgr.readEmail(strGroupId, intUserId, intEmailId);

        }
    }
}
