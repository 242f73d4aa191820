/*
 * Shows one news item with its top-level comments and counts each view. On GET the rendered item
 * is cached as an HTML fragment under preview/news, named by the id encrypted with "sys". When
 * that file already exists, nothing is loaded or counted and the display fields stay unset. When
 * it is missing, the hit counter is raised, the viewer is recorded, every display field is filled
 * and the fragment is written. OnPost optionally stores a new comment, then repeats the hit
 * counting and reloads the fields and comments without touching the cache file.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace FenraNia.Pages.office.news
{
    [Authorize, ValidateAntiForgeryToken]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;
        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        long _newsId;

        /// <summary>
        /// Bound from "id" on GET and POST. It keys every lookup and the cache file name.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intNewsId { get => _newsId; set => _newsId = value; }

        string _content;
        [BindProperty]
        public string strContent { get => _content; set => _content = value; }

        public string strSubject;
        public string strDeptName;
        public string strUserName;
        public string strSendTime;
        public string strViewCount;
        public string strNewsContent;
        public string strAttachment;
        public long TotalItems;

        public DataTable dtbNewsComment = new DataTable();

        public string strMessage;
        public void OnGet()
        {
            StreamWriter writer = null;

            // The existence check gates the whole load. Only a request that finds no cached file
            // raises the hits or records a viewer.
            if (!System.IO.File.Exists(FenraNia.Code.Global.RootPath + "/preview/news/" + Global.Encrypt(intNewsId.ToString(), "sys") + ".htm"))
            {
                try
                {
                    strMessage = "";

                    Global.WriteTrace("*** " + FenraNia.News.GetNewsSubject(intNewsId) + " ***");

                    // The current hits are read first. IncreaseNewsHits receives the old value and
                    // returns the new one, which is then passed to AddViewer and shown in the view
                    // count text.
                    string strHits = FenraNia.News.GetNewsHits(intNewsId);
                    string strUserId = Global.GetCookieString(Global.xmlSite, Global.strCkeLoginUserId, false);
                    strHits = FenraNia.News.IncreaseNewsHits((intNewsId), strHits);

                    FenraNia.News.AddViewer(intNewsId, strHits, strUserId);

                    strSubject = FenraNia.News.GetNewsSubject(intNewsId);
                    strDeptName = FenraNia.Dept.GetDeptName(FenraNia.News.GetNewsDeptId(intNewsId), Global.strLoginLanguageId);
                    strUserName = FenraNia.User.GetUserName(FenraNia.News.GetNewsPublishId(intNewsId), Global.strLoginLanguageId);
                    strSendTime = Global.GetShortDateString(FenraNia.News.GetNewsCreateTime(intNewsId));
                    // The localized template carries a [TEXT] placeholder that receives the hit
                    // count. For example, a template "Viewed [TEXT] times" with 42 hits becomes
                    // "Viewed 42 times".
                    strViewCount = _stringLocalizer["ViewCountText"].ToString().Replace("[TEXT]", strHits);
                    strNewsContent = FenraNia.News.GetNewsContent(intNewsId);
                    strAttachment = FenraNia.Common.DisplayAttachment(FenraNia.News.GetNewsAttachment(intNewsId), _stringLocalizer["Read the attached file."], Global.enumAttachmentCSS.attachment, true);

                    string strCondition;
                    // CommentId=0 limits the count to top-level comments on this item.
                    strCondition = " AND [CommentId]=0 AND [NewsId]=" + intNewsId.ToString();

                    TotalItems = FenraNia.News.GetNewsCommentCount(strCondition);

                    dtbNewsComment = FenraNia.News.GetNewsCommentList(intNewsId, Global.strLoginLanguageId, 0, 0, "");

                    // The cache directory is created on demand, before the fragment file is
                    // opened.
                    if (!Directory.Exists(FenraNia.Code.Global.RootPath + "/preview/news"))
                    {
                        Directory.CreateDirectory(FenraNia.Code.Global.RootPath + "/preview/news");
                    }
                    writer = System.IO.File.CreateText(FenraNia.Code.Global.RootPath + "/preview/news/" + Global.Encrypt(intNewsId.ToString(), "sys") + ".htm");

                    if (writer != null)
                    {
                        // The fragment holds, in order: the subject, the author and date line with
                        // the view count, the attachment block (only when there is one), the body
                        // content, and a Back link that calls jscomjs_returnPage.
                        writer.WriteLine("<div class='w3-padding'>");
                        writer.WriteLine("<div class='w3-center std-card-title std-title-constract'>" + strSubject + "</div>");
                        writer.WriteLine("<div class='w3-opacity w3-border-bottom w3-margin-bottom'>");
                        writer.WriteLine("<span class='std-f14'>" + _stringLocalizer["By"] + ": " + strUserName + ", " + _stringLocalizer["Date"] + ": " + strSendTime + "</span><span class='std-f14 w3-right'>" + strViewCount + "</span>");
                        writer.WriteLine("</div>");

                        if (strAttachment != string.Empty)
                        {
                            writer.WriteLine("<div class='w3-large w3-center'>");
                            writer.WriteLine(strAttachment);
                            writer.WriteLine("</div>");
                        }


                        writer.WriteLine("<div class='w3-container std-f14 std-news'>");
                        writer.WriteLine(strNewsContent);
                        writer.WriteLine("</div>");
                        writer.WriteLine("<div class='w3-center w3-padding-24'>");
                        writer.WriteLine("<a onclick=\"jscomjs_returnPage()\" class='std-easybutton std-button-larger w3-round w3-padding-small'><span class='std-f14'>" + _stringLocalizer["Back"] + "</span></a>");
                        writer.WriteLine("</div>");
                        writer.WriteLine("</div>");

                        // Closing flushes the fragment to disk. From then on, GETs for this id
                        // find the file and skip the load.
                        writer.Close();
                    }
                }
                catch (Exception ex)
                {
                    // If the failure happens while the writer is still open, it is closed here so
                    // the file handle is released.
                    if (writer != null && writer.BaseStream != null)
                        writer.Close();

                    // Debug mode adds the exception detail from CompriseErrorMessage. Otherwise
                    // only the generic localized lines are shown.
                    if (Global.blDebug)
                        strMessage = Global.CompriseMessage(
                            _stringLocalizer["Could not load page."],
                            Global.CompriseErrorMessage(ex, FenraNia.Code.Global.RootPath),
                            _stringLocalizer["Please contact system administrator for assistant."]
                            );
                    else
                        strMessage = Global.CompriseMessage(
                            _stringLocalizer["Could not load page."],
                            _stringLocalizer["Please contact system administrator for assistant."]
                        );
                }
            }
        }
        public void OnPost()
        {
            strMessage = "";
            try
            {
                Global.WriteDebug("*** " + FenraNia.News.GetNewsSubject(intNewsId) + " ***");

                // Whitespace-only input adds no comment. Other text goes through CheckText with a
                // 2000-character limit and is stored as a top-level comment (parent 0) by the
                // login user.
                if (!string.IsNullOrWhiteSpace(strContent))
                    FenraNia.News.AddNewsComment(intNewsId, 0, Global.strLoginUserId, new TextChecker().CheckText(strContent, false, 2000, ""));

                // A POST also counts as a view: the hits are raised and the viewer recorded just
                // as on a first GET.
                string strHits = FenraNia.News.GetNewsHits(intNewsId);
                Global.WriteDebug("*** News hits is " + strHits + " ***");
                string strUserId = Global.GetCookieString(Global.xmlSite, Global.strCkeLoginUserId, false);
                Global.WriteDebug("*** User logged in is " + strUserId+ " ***");
                strHits = FenraNia.News.IncreaseNewsHits((intNewsId), strHits);


                Global.WriteDebug("*** News hits increased: " + strHits + " ***");

                FenraNia.News.AddViewer(intNewsId, strHits, strUserId);

                strSubject = FenraNia.News.GetNewsSubject(intNewsId);
                strDeptName = FenraNia.Dept.GetDeptName(FenraNia.News.GetNewsDeptId(intNewsId), Global.strLoginLanguageId);
                strUserName = FenraNia.User.GetUserName(FenraNia.News.GetNewsPublishId(intNewsId), Global.strLoginLanguageId);
                strSendTime = Global.GetShortDateString(FenraNia.News.GetNewsCreateTime(intNewsId));
                strViewCount = _stringLocalizer["ViewCountText"].ToString().Replace("[TEXT]", strHits);
                strNewsContent = FenraNia.News.GetNewsContent(intNewsId);
                // This overload omits the CSS and flag arguments passed on GET.
                strAttachment = FenraNia.Common.DisplayAttachment(FenraNia.News.GetNewsAttachment(intNewsId), _stringLocalizer["Read the attached file."]);

                string strCondition;
                // An id of 0 gives the always-false " AND 0=1", so the comment count is 0.
                if (intNewsId == 0)
                {
                    strCondition = " AND 0=1";
                }
                else
                {
                    strCondition = " AND [CommentId]=0 AND [NewsId]=" + intNewsId.ToString();
                }

                TotalItems = FenraNia.News.GetNewsCommentCount(strCondition);

                dtbNewsComment.Clear();
                // The list is also limited to CommentId=0 here, matching the count.
                dtbNewsComment = FenraNia.News.GetNewsCommentList(intNewsId, Global.strLoginLanguageId, 0, 0, " AND [CommentId]=0");
            }
            catch (Exception ex)
            {
                if (Global.blDebug)
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Could not load page."],
                        Global.CompriseErrorMessage(ex, FenraNia.Code.Global.RootPath),
                        _stringLocalizer["Please contact system administrator for assistant."]
                        );
                else
                    strMessage = Global.CompriseMessage(
                        _stringLocalizer["Could not load page."],
                        _stringLocalizer["Please contact system administrator for assistant."]
                    );
            }
        }
    }
}
