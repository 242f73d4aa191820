/*
 * Backs the edit form for a post under the fixed type id 16392580, plus two JSON handlers for that
 * post's attachment files. OnGet loads the post through CmsCommentDal.GetPostData inside a
 * transaction, fills the bound form fields and issues strTempGuid, which the form posts back.
 * OnPost requires that value to be 32 characters, writes the change with CmsPostDal.UpdatePost,
 * moves attachments with MoveAttachments and only then commits. OnPostDeleteFile and
 * OnGetHomePicture read their inputs through GetParam and build the same storage path from the
 * storage root, ws_machine, a temps or stores folder, the hex value and the edit id. Failures end
 * in strMessage or a JSON message.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using FenraNia;

namespace FenraNia.Pages.office.mgmt.cms.learning
{
    [Authorize()]
    [ValidateAntiForgeryToken]
    public partial class editModel : PageModel
    {
        /// <summary>
        /// Supplies the user-facing messages; each lookup key is the Chinese text itself, which
        /// IStringLocalizer returns as the value when no translation is found.
        /// </summary>
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<editModel> _stringLocalizer;

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// 文章编号
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId{ get; set; }

        /// <summary>
        /// 页数
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage{ get; set; }


        #region 表单变量

        /// <summary>
        /// Bound from the posted form. OnGet also fills it from the post's to_id column, so the
        /// form opens with the stored value, and OnPost rejects it when empty.
        /// </summary>
        [BindProperty]
        public string? ToId{ get; set; }

        [BindProperty]
        public string? ToName{ get; set; }

        /// <summary>
        /// Passed to UpdatePost without a check, so unlike ToId an empty value is accepted.
        /// </summary>
        [BindProperty]
        public string? ToUser{ get; set; }

        [BindProperty]
        public string? ToUserName{ get; set; }

        /// <summary>
        /// Filled from post_title on GET; OnPost refuses an empty title before any database work.
        /// </summary>
        [BindProperty]
        public string? strPostTitle{ get; set; }

        /// <summary>
        /// Holds the decoded stored content on GET. On POST, when the type id is positive, it is
        /// overwritten by strPostContentRichtext before the emptiness check, so that field is what
        /// gets saved.
        /// </summary>
        [BindProperty]
        public string? strPostContent{ get; set; }

        [BindProperty]
        public string? strPostContentRichtext{ get; set; }

        /// <summary>
        /// Starts as true for a fresh form. OnGet replaces it with whether is_published maps to
        /// flag 1, and OnPost sends it as 1 or 0.
        /// </summary>
        [BindProperty]
        public bool isPublished{ get; set; } = true;

        [BindProperty]
        public bool isAllowComment{ get; set; } = true;

        /// <summary>
        /// Round-trips between GET and POST: OnGet sets it to prefix + id + suffix, and OnPost
        /// refuses to go on unless the whole string is exactly 32 characters.
        /// </summary>
        [BindProperty]
        public string? strTempGuid{ get; set; }

        #endregion

        /// <summary>
        /// Raw attachment column of the post, set only when exactly one post row comes back.
        /// </summary>
        public string strAttach;

        /// <summary>
        /// Upload limit in bytes from UploadHelper.GetMaxFileSize; strAttachMaxSize is the K or M
        /// label built from it for the page.
        /// </summary>
        public long intMaxFileSize;
        public string strAttachMaxSize;

        /// <summary>
        /// True only when the request that ran OnGet used the POST method.
        /// </summary>
        public bool isPost;

        /// <summary>
        /// Message shown on the page; the handlers set it and return early instead of throwing.
        /// </summary>
        public string strMessage;

        public string strStorageError;

        #region 页面加载方法

        /// <summary>
        /// Prepares the form: leaves for the readfile page on a negative id, otherwise loads the
        /// post, issues the temp id and works out the upload limit label.
        /// </summary>
        public void OnGet()
        {
            // Only negative ids are sent back to the readfile page; 0 and positive ids go on to
            // the load.
            if(intPostId < 0)
            {
                Response.Redirect($"../readfile.shtml?type_id=16392580&id={intPostId}&pager={intPage}");
                return;
            }

            // Checked before any connection is opened, so a user without rights only gets the
            // message and an empty form.
            if(NoPermission())
            {
                strMessage = _stringLocalizer["您没有权限进行该操作！"];
                return;
            }

            // 判断是否需要生成临时文件，可用于临时保存编辑信息
            string strSaveGuid = "";

            // 获取文章栏目编号
            string strTypeId = ComFunc.so_int("16392580").ToString();

            // 获取文章信息
            using(DbConnection conn=ConnFactory.CreateConnection())
            {


                AppHelper.BeginTransaction(conn);
                // Table 0 of the result is read as a single status row with result and message,
                // and table 1 as the post rows; a new empty DataTable is passed as the second
                // argument.
                DataSet dsCmsPost = CmsCommentDal.GetPostData(conn,new DataTable(),intPostId, ComFunc.so_int(strTypeId), User.Identity.Name);

                // Any status row count other than exactly one is treated as a system error.
                if(dsCmsPost.Tables[0].Rows.Count == 1)
                {
                    if(ComFunc.nvl(dsCmsPost.Tables[0].Rows[0]["result"]) == "success")
                    {

                        DataTable dtbCmsPost = dsCmsPost.Tables[1];
                        // 若只有一条数据，获取文章内容
                        if(dtbCmsPost.Rows.Count == 1)
                        {
                            // A save id is taken only when exactly one post row exists; if none
                            // does, strSaveGuid stays empty and a fresh temp id is issued further
                            // down.
                            strSaveGuid = AppHelper.NewSaveGuid();
                            strPostTitle = ComFunc.nvl(dtbCmsPost.Rows[0]["post_title"]);
                            strPostContent = ComFunc.nvl(dtbCmsPost.Rows[0]["post_content"]);
                            // Stored content is decoded before it is put in the editor field.
                            strPostContent = ComFunc.DecodeContent(strPostContent);
                            strAttach = ComFunc.nvl(dtbCmsPost.Rows[0]["attachment"]);
                            ToId = ComFunc.nvl(dtbCmsPost.Rows[0]["to_id"]);
                            ToName = ComFunc.nvl(dtbCmsPost.Rows[0]["to_name"]);
                            ToUser = ComFunc.nvl(dtbCmsPost.Rows[0]["to_user"]);
                            ToUserName = ComFunc.nvl(dtbCmsPost.Rows[0]["to_user_name"]);
                            // Both flags are true only when ToFlag of the stored text yields 1;
                            // any other result unchecks the box.
                            isPublished = ComFunc.ToFlag(ComFunc.nvl(dtbCmsPost.Rows[0]["is_published"])) == 1;
                            isAllowComment = ComFunc.ToFlag(ComFunc.nvl(dtbCmsPost.Rows[0]["is_allow_comment"])) == 1;
                        }

                    }
                    else
                    {
                        // A session result asks the user to log in again; any other failure shows
                        // the message column from the status row.
                        if(ComFunc.nvl(dsCmsPost.Tables[0].Rows[0]["result"]) == "session")
                        {
                            strMessage = _stringLocalizer["请重新登录！"];
                        }
                        else
                        {
                            strMessage = ComFunc.nvl(dsCmsPost.Tables[0].Rows[0]["message"]);
                        }

                        // The early returns close the connection without CommitTransaction.
                        conn.Close();

                        return;
                    }
                }
                else
                {
                    strMessage = _stringLocalizer["系统错误！"];

                    conn.Close();

                    return;
                }


                // Reached only after a success status row, so the commit follows a completed read.
                AppHelper.CommitTransaction(conn);


                conn.Close();
            }

            // 判断是否需要生成临时文件，可用于临时保存编辑信息
            if(strSaveGuid == "")
            {
                // The prefix and suffix wrap the id. OnPost later demands 32 characters for the
                // whole string, so prefix, id and suffix lengths must add up to 32.
                strTempGuid = ComFunc.Getws_prefix + AppHelper.NewTempGuid() + ComFunc.Getws_suffix;
            }
            else
            {
                strTempGuid = ComFunc.Getws_prefix + strSaveGuid + ComFunc.Getws_suffix;
            }

            // The attach setting is the allowed extension list; when nvl finds it empty, the
            // built-in list in the next call is used.
            string? strAttachTypes = SysConfig.GetSetting("attach");

            // 获取附件允许的最大上传字节
            intMaxFileSize = UploadHelper.GetMaxFileSize(ComFunc.nvl(strAttachTypes, ".jpg|.jpeg|.png|.webp|.gif|.svg|.doc|.docx|.xls|.xlsx|.ppt|.pptx|.msg|.pdf|.txt|.rar|.zip|.apk|.mp4|.mp3"));
            // 当允许上传的最大字节数不小于1M时则计算出相应的M值
            if (intMaxFileSize / 1024 / 1024 > 0)
            {
                // Integer division truncates: 5242880 bytes gives 5242880/1024/1024 = 5, shown as
                // 5M; 1572864 bytes also gives 1M, not 1.5M.
                strAttachMaxSize = $"{intMaxFileSize / 1024 / 1024}M";
            }
            // 当允许上传的最大字节数小于1M时则计算出相应的K值
            else
            {
                // Below 1 MiB the value is shown in K: 524288 bytes gives 512K, and anything under
                // 1024 bytes gives 0K.
                strAttachMaxSize = $"{intMaxFileSize / 1024}K";
            }

            // 是否为POST请求方式
            isPost = Request.Method == "POST";
        }

        #endregion


        #region 修改方法

        /// <summary>
        /// Validates the form, saves the change and redirects to the post's read page. Every
        /// failure after the temp id is parsed hands it to ComFunc.SetSaveGuid before returning.
        /// </summary>
        public void OnPost()
        {
            // Without a 32-character temp id no save id can be derived, so this failure returns
            // before anything is handed back.
            if(ComFunc.nvl(strTempGuid).Length != 32)
            {
                strMessage = _stringLocalizer["参数缺失！"];
                return;
            }

            // strSaveGuid, derived from the temp id, is what MoveAttachments receives and what
            // names the folder removed when the update is rejected.
            string strSaveGuid = ComFunc.GetTempGuid(strTempGuid);

            if(NoPermission())
            {
                strMessage = _stringLocalizer["您没有权限进行该操作！"];
                ComFunc.SetSaveGuid(strTempGuid);
                return;
            }

            // A negative id is a system error here, whereas OnGet redirects on it.
            if(intPostId < 0)
            {
                strMessage = _stringLocalizer["系统错误！"];
                ComFunc.SetSaveGuid(strTempGuid);
                return;
            }

            // 获取文章栏目编号
            string strTypeId = ComFunc.so_int("16392580").ToString();

            // The scope must be chosen; ToUser has no such check.
            if(ComFunc.nvl(ToId) == "")
            {
                strMessage = _stringLocalizer["信息公开范围为空，请重新选择！"];
                ComFunc.SetSaveGuid(strTempGuid);
                return;
            }

            if(ComFunc.nvl(strPostTitle) == "")
            {
                strMessage = _stringLocalizer["信息标题为空，请重新输入！"];
                ComFunc.SetSaveGuid(strTempGuid);
                return;
            }

            // For a positive type id the rich text field replaces strPostContent, so it is the
            // rich text that must be non-empty and that gets saved.
            if(ComFunc.so_int(strTypeId) > 0)
            {
                strPostContent = strPostContentRichtext;

                if(ComFunc.nvl(strPostContent) == "")
                {
                    strMessage = _stringLocalizer["信息内容为空，请重新输入！"];
                    ComFunc.SetSaveGuid(strTempGuid);
                    return;
                }
            }

            using(DbConnection conn=ConnFactory.CreateConnection())
            {


                AppHelper.BeginTransaction(conn);


                // The client address is the X-Forwarded-For header when it is not blank, otherwise
                // the connection's remote IP. The returned table's single row carries result and
                // message.
                DataTable dtbCmsPost = CmsPostDal.UpdatePost(conn,intPostId, strTypeId, ToId, ToUser, strPostTitle, strPostContent, isPublished ? 1 : 0, isAllowComment ? 1 : 0, User.Identity.Name, ComFunc.nvl(Request.Headers["X-Forwarded-For"]).Trim() == "" ? HttpContext.Connection.RemoteIpAddress?.ToString() : Request.Headers["X-Forwarded-For"].ToString());
                if(dtbCmsPost.Rows.Count == 1)
                {
                    if(ComFunc.nvl(dtbCmsPost.Rows[0]["result"]) == "success")
                    {
                        // Attachments move inside the open transaction; if MoveAttachments fails,
                        // the connection is closed without CommitTransaction and the page shows no
                        // message from this method.
                        if(!MoveAttachments(strTempGuid,strSaveGuid,conn))
                        {

                            conn.Close();

                            return;
                        }

                        AppHelper.CommitTransaction(conn);

                        conn.Close();


                        // On success the user goes to the shared post read page with the same
                        // type, id and pager.
                        Response.Redirect($"../post/read?type_id={strTypeId}&id={intPostId}&pager={intPage}");
                    }
                    else
                    {
                        if(ComFunc.nvl(dtbCmsPost.Rows[0]["result"]) == "session")
                        {
                            strMessage = _stringLocalizer["请重新登录！"];
                        }
                        else
                        {
                            strMessage = ComFunc.nvl(dtbCmsPost.Rows[0]["message"]);
                        }

                        // A rejected update closes the connection without committing, then clears
                        // the temp id and removes the save folder.
                        conn.Close();

                        // 编辑或回复帖子时将临时保存编号清除
                        ComFunc.SetSaveGuid(strTempGuid);
                        // The folder is the storage root, then ws_machine without its first two
                        // characters, then Digits of the first two save-id characters, those two
                        // characters, and the rest of the save id, joined with backslashes.
                        AppHelper.DeletePath(GetStorageRoot() + "\\" + ws_machine.Substring(2) + "\\" + Digits(strSaveGuid.Substring(0, 2)) + "\\" + strSaveGuid.Substring(0, 2) + "\\" + strSaveGuid.Substring(2));
                    }
                }
                else
                {
                    // Any row count other than one is a system error; the save folder is kept in
                    // this case.
                    strMessage = _stringLocalizer["系统错误！"];
                    ComFunc.SetSaveGuid(strTempGuid);
                }
            }
        }

        /// <summary>
        /// 文件删除
        /// </summary>
        public ActionResult OnPostDeleteFile()
        {
            // Deletes one file from a temp or store edit folder and returns JSON text. Checks run
            // in order and the first failure wins: the user's rights, type, a 32-character id with
            // no path part, a 10-character hex value, a positive integer folder with a bare file
            // name, then a style of "", "post" or "learning".
            string strType = GetParam("hType");
            // Every value comes from GetParam; none of them is bound as a page property.
            string strStyle = GetParam("hStyle");
            string strId = GetParam("hId");
            string strHex10 = GetParam("hHex10");
            string strFolder = GetParam("hFolder");
            string strFile = GetParam("hFile");

            // Set by exactly one branch of the check chain below and returned as text content.
            string jsonResult;

            // 验证权限
            if(NoPermission())
            {
                jsonResult = ComFunc.MessageJson(_stringLocalizer["您没有权限进行该操作！"]).ToString();
            }
            // 验证编辑ID方式是否合法
            else if(!(strType == "temp" || strType == "store"))
            {
                jsonResult = ComFunc.MessageJson(_stringLocalizer["参数错误！"]).ToString();
            }
            // 验证编辑ID是否合法
            else if(ComFunc.nvl(strId).Length != 32 || Path.GetFileName(strId) != strId)
            {
                jsonResult = ComFunc.MessageJson(_stringLocalizer["编辑ID错误！"]).ToString();
            }
            // 验证HEX10是否合法
            else if(ComFunc.nvl(strHex10).Length != 10)
            {
                jsonResult = ComFunc.MessageJson(_stringLocalizer["参数错误！"]).ToString();
            }
            // 验证文件路径是否合法
            else if(ComFunc.IsInt(strFolder) == false || ComFunc.so_int(strFolder) <= 0 || ComFunc.nvl(strFile) == "" || Path.GetFileName(strFile) != strFile)
            {
                jsonResult = ComFunc.MessageJson(_stringLocalizer["参数错误！"]).ToString();
            }
            // 验证样式是否合法
            else if(!(ComFunc.nvl(strStyle) == "" || ComFunc.nvl(strStyle) == "post" || ComFunc.nvl(strStyle) == "learning"))
            {
                jsonResult = ComFunc.MessageJson(_stringLocalizer["参数错误！"]).ToString();
            }
            else
            {
                // BigInteger reads hex as two's complement: a first digit of 0 to 7 gives a
                // positive value (00000000FF is 255), while 8 to F gives a negative one
                // (FFFFFFFFFF is -1), before the cast to Int128.
                Int128 intHex10 = (Int128)System.Numerics.BigInteger.Parse(strHex10, System.Globalization.NumberStyles.AllowHexSpecifier);
                // The result is used as text: a string starting with { counts as a failure and
                // becomes a system error message, and anything else lets the file check go on.
                jsonResult = ComFunc.CheckHex10(intHex10);
                if(jsonResult.StartsWith("{"))
                {
                    jsonResult = ComFunc.MessageJson(_stringLocalizer["系统错误！"]).ToString();
                }
                else
                {
                    // Each path level is checked in turn: root/machine/temps or
                    // stores/Digits(first two hex chars)/first two hex chars/last eight hex
                    // chars/edit id/file. For hex 0a1b2c3d4e the tail is
                    // Digits("0a")/0a/1b2c3d4e/id/file; any missing level gives the not-found
                    // message.
                    if(!Directory.Exists(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores")) || !Directory.Exists(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores") + "/" + Digits(strHex10.Substring(0, 2))) || !Directory.Exists(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores") + "/" + Digits(strHex10.Substring(0, 2)) + "/" + strHex10.Substring(0, 2)) || !Directory.Exists(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores") + "/" + Digits(strHex10.Substring(0, 2)) + "/" + strHex10.Substring(0, 2) + "/" + strHex10.Substring(2)) || !Directory.Exists(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores") + "/" + Digits(strHex10.Substring(0, 2)) + "/" + strHex10.Substring(0, 2) + "/" + strHex10.Substring(2) + "/" + strId) || System.IO.File.Exists(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores") + "/" + Digits(strHex10.Substring(0, 2)) + "/" + strHex10.Substring(0, 2) + "/" + strHex10.Substring(2) + "/" + strId + "/" + strFile) == false)
                    {
                        jsonResult = ComFunc.MessageJson(_stringLocalizer["文件不存在！"]).ToString();
                    }
                    // 文件是否存在
                    else
                    {
                        try
                        {
                            // Errors from the delete are caught and their message is returned as
                            // JSON instead of propagating.
                            AppHelper.DeletePath(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores") + "/" + Digits(strHex10.Substring(0, 2)) + "/" + strHex10.Substring(0, 2) + "/" + strHex10.Substring(2) + "/" + strId + "/" + strFile);

                            // The post and learning styles both return the plain success message;
                            // the empty style returns strFolder and strFile as result fields
                            // instead.
                            if(strStyle == "post")
                            {
                                jsonResult = ComFunc.MessageJson(_stringLocalizer["删除成功！"]).ToString();
                            }
                            else if(strStyle == "learning")
                            {
                                jsonResult = ComFunc.MessageJson(_stringLocalizer["删除成功！"]).ToString();
                            }
                            else
                            {
                                jsonResult = ComFunc.ResultJson("strFolder", strFolder, "strFile", strFile).ToString();
                            }
                        }
                        catch(Exception e)
                        {
                            jsonResult = ComFunc.MessageJson(e.Message).ToString();
                        }
                    }
                }
            }

            // The JSON is sent as plain content, not through a JSON result type.
            return Content(jsonResult);
        }

        /// <summary>
        /// 首页图片
        /// </summary>
        public ActionResult OnGetHomePicture()
        {
            // Runs the same checks as OnPostDeleteFile, except the rights, and the style must be
            // "post" or "learning". Only the file's existence is confirmed and nothing on disk changes.
            string strType = GetParam("hType");
            string strStyle = GetParam("hStyle");
            string strId = GetParam("hId");
            string strHex10 = GetParam("hHex10");
            string strFolder = GetParam("hFolder");
            string strFile = GetParam("hFile");

            string jsonResult;

            // 验证编辑ID方式是否合法
            if(!(strType == "temp" || strType == "store"))
            {
                jsonResult = ComFunc.MessageJson(_stringLocalizer["参数错误！"]).ToString();
            }
            // 验证编辑ID是否合法
            else if(ComFunc.nvl(strId).Length != 32 || Path.GetFileName(strId) != strId)
            {
                jsonResult = ComFunc.MessageJson(_stringLocalizer["编辑ID错误！"]).ToString();
            }
            // 验证HEX10是否合法
            else if(ComFunc.nvl(strHex10).Length != 10)
            {
                jsonResult = ComFunc.MessageJson(_stringLocalizer["参数错误！"]).ToString();
            }
            // 验证文件路径是否合法
            else if(ComFunc.IsInt(strFolder) == false || ComFunc.so_int(strFolder) <= 0 || ComFunc.nvl(strFile) == "" || Path.GetFileName(strFile) != strFile)
            {
                jsonResult = ComFunc.MessageJson(_stringLocalizer["参数错误！"]).ToString();
            }
            // 验证样式是否合法
            else if(!(ComFunc.nvl(strStyle) == "post" || ComFunc.nvl(strStyle) == "learning"))
            {
                jsonResult = ComFunc.MessageJson(_stringLocalizer["参数错误！"]).ToString();
            }
            else
            {
                // Parsed exactly as in the delete handler, so a leading hex digit of 8 to F again
                // yields a negative value.
                Int128 intHex10 = (Int128)System.Numerics.BigInteger.Parse(strHex10, System.Globalization.NumberStyles.AllowHexSpecifier);
                // A result starting with { turns into the system error message, as in the delete
                // handler.
                jsonResult = ComFunc.CheckHex10(intHex10);
                if(jsonResult.StartsWith("{"))
                {
                    jsonResult = ComFunc.MessageJson(_stringLocalizer["系统错误！"]).ToString();
                }
                else
                {
                    // Same level-by-level existence check as the delete handler; after validation,
                    // a missing level is the only failure reported.
                    if(!Directory.Exists(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores")) || !Directory.Exists(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores") + "/" + Digits(strHex10.Substring(0, 2))) || !Directory.Exists(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores") + "/" + Digits(strHex10.Substring(0, 2)) + "/" + strHex10.Substring(0, 2)) || !Directory.Exists(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores") + "/" + Digits(strHex10.Substring(0, 2)) + "/" + strHex10.Substring(0, 2) + "/" + strHex10.Substring(2)) || !Directory.Exists(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores") + "/" + Digits(strHex10.Substring(0, 2)) + "/" + strHex10.Substring(0, 2) + "/" + strHex10.Substring(2) + "/" + strId) || !System.IO.File.Exists(GetStorageRoot() + "/" + ws_machine.Substring(2) + "/" + (strType == "temp" ? "temps" : "stores") + "/" + Digits(strHex10.Substring(0, 2)) + "/" + strHex10.Substring(0, 2) + "/" + strHex10.Substring(2) + "/" + strId + "/" + strFile))
                    // 文件是否存在
                    {
                        jsonResult = ComFunc.MessageJson(_stringLocalizer["文件不存在！"]).ToString();
                    }
                    else
                    {
                        try
                        {
                            // Both accepted styles answer with the same success message, and
                            // nothing is written anywhere.
                            if(strStyle == "post")
                            {
                                jsonResult = ComFunc.MessageJson(_stringLocalizer["设置成功！"]).ToString();
                            }
                            else if(strStyle == "learning")
                            {
                                jsonResult = ComFunc.MessageJson(_stringLocalizer["设置成功！"]).ToString();
                            }
                            else
                            {
                                jsonResult = ComFunc.ResultJson("strFolder", strFolder, "strFile", strFile).ToString();
                            }
                        }
                        catch(Exception e)
                        {
                            jsonResult = ComFunc.MessageJson(e.Message).ToString();
                        }
                    }
                }
            }
            // Returned as plain content, like the delete handler's JSON.
            return Content(jsonResult);
        }

        #endregion
    }
}
