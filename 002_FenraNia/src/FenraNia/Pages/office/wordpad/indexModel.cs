/*
 * Runs the word-pad page. OnGet stores or restores a subject search, then loads one page of OaWord
 * rows, sorted by subject and then id. The SelectDocument, AddDocument, UpdateDocument,
 * DeleteDocument and CloneDocument handlers answer the page's script calls. Each one goes through
 * stored procedure spOaWord000007Read, or through spOaWord000007Act with an action word. Every
 * database call sits between setting WebCore.OaRead or WebCore.OaWrite to true and back to false,
 * so any new call must keep that pairing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace FenraNia.Pages.office.wordpad
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(Microsoft.Extensions.Localization.IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from the "pager" query value on GET and zero when absent; OnGet sends any value
        /// below 1 to the data query as page 1.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }

        /// <summary>
        /// Posted with the form; UpdateDocument passes it to the stored procedure as the row to
        /// change, while OnGet only copies it.
        /// </summary>
        [BindProperty]
        public long intWordId { get; set; }

        [BindProperty]
        public string strWordSubject { get; set; }

        [BindProperty]
        public string strWordContent { get; set; }

        /* response content */
        long lngPage, lngWordId;
        string strSubjectValue, strContentValue;
        public long TotalItems;
        public int PageSize = 10;
        public string strPager;
        public bool isPrintPDF;
        public DataTable dtbWord;
        public string strMessage = "";

        /*get memory */
        public void OnGet()
        {
            string strSearch = HttpContext.Request.Query["search"];
            lngPage = CurrentPage;
            lngWordId = intWordId;
            strSubjectValue = strWordSubject;
            strContentValue = strWordContent;

            // The search value has three cases. When it is absent (null) this block is skipped and
            // all rows are listed. When it is non-empty it is saved and paging restarts. When it
            // is present but empty, the saved search is restored through a redirect.
            if (strSearch != null)
            {
                //set previous state
                if (!string.IsNullOrEmpty(strSearch))//保存上一次搜尋條件
                {
                    // A new filter starts at page 1, so a page number from the previous result set
                    // is not applied to a different, possibly shorter, result.
                    CurrentPage = 1;
                    AltpConfigMgr.altpSetConfig("searchWordPad", strSearch);
                }
                else
                {   //已經有設定模組暫存值
                    // Example: "?search=" with "abc" saved redirects to "?search=abc", and that
                    // request then takes the non-empty branch; a saved empty value redirects with
                    // no search at all. Only when nothing is stored does the request fall through
                    // and list every row.
                    if (AltpConfigMgr.altpIsExist("searchWordPad"))
                    {
                        string strSavedSearch = AltpConfigMgr.altpGetConfig("searchWordPad");
                        if (!string.IsNullOrEmpty(strSavedSearch))
                        {
                            //redirect to query page and add query arguments (if have any)
                            WebHelper.OaRedirect(HttpContext, "/office/wordpad?search=" + HttpUtility.UrlEncode(strSavedSearch));
                        }
                        else
                        {
                            //redirect to query page and add query arguments (if have any)
                            WebHelper.OaRedirect(HttpContext, "/office/wordpad");
                        }
                        // Ends the handler so the redirect is not followed by the data load.
                        return;
                    }
                }
            }

            string strSubject = strSearch; //get subject of title from textbox
            if (strSubject == null)
            {
                strSubject = "";
            }


            //get dataset
            WebCore.OaRead = true;
            // OaDataSet fills dtbWord by reference with one page, and its return value becomes
            // TotalItems for TotalPages. A filter is added only for a non-empty subject, and
            // single quotes are doubled so the search stays inside the LIKE literal, e.g. O'Brien
            // becomes '%O''Brien%'.
            TotalItems = WebCore.OaDataSet(ref dtbWord,
                                                "OaWord",
                                                "OaId",
                                                "OaSubject Asc,OaId Asc",
                                                string.IsNullOrEmpty(strSubject) ? "" : "Convert(OaSubject,AnsiString) like '%" + strSubject.Replace("'", "''") + "%'",
                                                PageSize,
                                                CurrentPage <= 0 ? 1 : CurrentPage
                                            );
            WebCore.OaRead = false;

            //build return string
            strPager = "";

            return;
        }

        public long TotalPages
        {
            get
            {
                // Rounds up without floating point: 25 items at 10 per page give 24 / 10 + 1 = 3,
                // and 0 items give -1 / 10 + 1 = 1, because integer division truncates toward
                // zero.
                return (TotalItems - 1) / PageSize + 1;
            }
        }

        //總言語設置選擇modal
        public ActionResult OnGetSelectDocument()
        {
            //execute SP
            WebCore.OaExecuteSP("spOaWord000007Read","");

            //get return string
            DataTable objTable = (DataTable)HttpContext.Items["obatTable000002"];
            // Stays null when no table is found under that key, and serializing null yields the
            // JSON text null.
            List<Dictionary<string, object>> listRows = null;
            if (objTable != null)
            {
                // Turns each row into a column-name-to-value dictionary, mapping DBNull to null so
                // the serializer writes JSON null instead of failing on the DBNull type.
                listRows = objTable.Rows.Cast<DataRow>()
                                   .Select(row => objTable.Columns.Cast<DataColumn>()
                                                          .ToDictionary(col => col.ColumnName, col => row[col] == DBNull.Value ? null : row[col]))
                                   .ToList();
            }
            string strReturn = System.Text.Json.JsonSerializer.Serialize(listRows);

            // JsonResult serializes the already-serialized text again, so the client receives a
            // JSON string that holds the array text and must parse it a second time.
            return new JsonResult(strReturn);
        }

        //新增總言語設置
        public ActionResult OnPostAddDocument()
        {
            //get request parameter
            string strSubject = HttpContext.Request.Form["strWordSubject"];
            // Missing form fields become empty strings, so the stored procedure always gets
            // strings.
            if (strSubject == null)
            {
                strSubject = "";
            }
            string strContent = HttpContext.Request.Form["strWordContent"];
            if ((strContent == null))
            {
                strContent = "";
            }

            //convert html code
            if (string.Compare(WebCore.OaGetConfig("sysServer"), "iis10", true) != 0)
            {
                if (strContent != "")
                {
                    strContent = WebHelper.OaHtmlEncode(strContent);
                }
            }


            //set write transaction
            WebCore.OaWrite = true;

            //execute SP
            WebCore.OaExecuteSP("spOaWord000007Act", "add", 0, strSubject, strContent);

            //get return string
            string strReturn = "0";

            //end write transaction
            //restore write transaction
            WebCore.OaWrite = false;

            return new JsonResult(strReturn);
        }

        //更新總言語設置
        public ActionResult OnPostUpdateDocument()
        {
            //get request parameter
            string strSubject = HttpContext.Request.Form["strWordSubject"];
            if (strSubject == null)
            {
                strSubject = "";
            }
            string strContent = HttpContext.Request.Form["strWordContent"];
            if ((strContent == null))
            {
                strContent = "";
            }

            //convert html code
            if (strContent != "")
            {
                // The update path always HTML-encodes non-empty content, with no sysServer check.
                strContent = HttpUtility.HtmlEncode(strContent);
            }

            //set write transaction
            WebCore.OaWrite = true;

            //execute SP
            WebCore.OaExecuteSP("spOaWord000007Act", "update", intWordId, strSubject, strContent);

            //get return string
            string strReturn = "0";

            //end write transaction
            //restore write transaction
            WebCore.OaWrite = false;

            return new JsonResult(strReturn);
        }

        //刪除總言語設置
        public void OnPostDeleteDocument()
        {
            //get posting string
            string strWordIdArg = HttpContext.Request.Query["wordid"]; //get wordid from request url
            // The id comes from the URL query, not the form, and is passed on as text. When it is
            // missing, the handler returns before the write flag is set and nothing is executed.
            if (strWordIdArg == null)
            {
                return;
            }

            //set write transaction
            WebCore.OaWrite = true;

            //execute SP
            WebCore.OaExecuteSP("spOaWord000007Act", "delete", strWordIdArg, "", "");

            //end write transation
            //restore write transaction
            WebCore.OaWrite = false;
        }

        //複製總言語設置
        public ActionResult OnPostCloneDocument()
        {
            //get posting string
            string strWordIdArg = HttpContext.Request.Query["wordid"]; //get wordid from request url
            // Uses the same query-string id as delete, but answers with a message instead of
            // returning silently.
            if (strWordIdArg == null)
            {
                return new JsonResult("No Data Found");
            }

            //set write transaction
            WebCore.OaWrite = true;

            //execute SP
            WebCore.OaExecuteSP("spOaWord000007Act", "clone", strWordIdArg, "", "");

            //end write transation
            //restore write transaction
            WebCore.OaWrite = false;

            // Returned whenever an id was given; the stored procedure's outcome is not inspected.
            return new JsonResult("New document was cloned and saved success!!");
        }
    }
}
