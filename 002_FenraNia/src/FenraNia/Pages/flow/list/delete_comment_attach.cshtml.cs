/*
 * Deletes workflow-class attachments of a run on an anti-forgery-checked POST and replies with
 * "0", a carriage return and a localized message. Comma-separated ids come from "guid" and
 * '*'-separated stored names come from the ATTACHMENT_NAME form field. The records are removed
 * under CLASS_WORKFLOW, each file and its two thumbnails are deleted from the attachment data
 * folder, and the run id is then registered with TAutoIdService if it is missing.
 */
using FenraNia.Const;
using FenraNia.Data;
using FenraNia.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.flow.list;

[Authorize]
[ValidateAntiForgeryToken]
public class delete_comment_attachModel : PageModel
{
    private readonly IStringLocalizer<delete_comment_attachModel> _stringLocalizer;

    public delete_comment_attachModel(IStringLocalizer<delete_comment_attachModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId { get; set; }

    [BindProperty(Name = "guid", SupportsGet = true)]
    public string strGuid { get; set; } = null!;

    public string strResponse { get; set; } = null!;

    public void OnPost()
    {
        try
        {
            var attachmentId = strGuid.Trim()!;
            var fileName = Conv.ToStr(Request.Form[TAttachmentService.fields.ATTACHMENT_NAME]).Trim();
            deleteSingleAttach(attachmentId, fileName);
            // Success and failure replies share the "0" prefix; only the text after the carriage
            // return differs, and failure also carries the GetTranError detail.
            strResponse = $"0\r{_stringLocalizer["operation_success"]}";
        }
        catch (Exception ex)
        {
            strResponse = $"0\r{_stringLocalizer["execution_failed"]}" + Utility.GetTranError(ex);
        }
    }

    /// <summary>
    /// 删除单个附件
    /// </summary>
    private void deleteSingleAttach(string attachmentId, string fileName)
    {
        var s = User.GetSys()!;

        string[] delAttachIds = attachmentId.Split(',');
        string[] delAttachs = fileName.Split('*');

        // Checked before anything is deleted, using the same unsplit strings that are split above.
        s.EnsureAttachmentExist(attachmentId, fileName);

        var TAttachment = new TAttachmentService(0);
        TAttachment.DoDelete(delAttachIds, TAttachmentService.CLASS_WORKFLOW, 0);

        // The last piece of the split is never visited. With names ending in '*', such as
        // "x.png*", that last piece is the empty string after the separator.
        for (int i = 0; i < delAttachs.Length - 1; i++)
        {
            string delInfo = delAttachs[i];

            //delete attach file
            var attach = s.AttachmentUpload.GetAttachment(s.AttachmentUpload, 0, AttachConstant.AttachFull.AttachNo + 1).DataPath;
            var path = Path.Combine(attach, delInfo);
            // Paths that resolve outside the data folder are skipped, and so are the thumbnail
            // deletes for that name.
            if (!IsInsideFolder(attach, path))
                continue;
            FileHelper.DeleteIfExists(path);

            //delete thumbnail
            path = Path.Combine(attach, delInfo + AttachConstant.AttachSpecial.FileSmallThumb);
            FileHelper.DeleteIfExists(path);

            //delete mini thumbnail
            path = Path.Combine(attach, delInfo + AttachConstant.AttachSpecial.FileMinThumb);
            FileHelper.DeleteIfExists(path);
        }

        if (!TAutoIdService.IsAutoId(TAutoIdService.PARENT_ID_NAME_ATTACH, longRunId))
            TAutoIdService.AddAutoId(TAutoIdService.PARENT_ID_NAME_ATTACH, longRunId);
    }

    private static bool IsInsideFolder(string folder, string path)
    {
        // With the separator appended, "/data/att" as root does not match "/data/attic/f"; an
        // empty folder resolves against the current directory.
        var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
        root = Path.TrimEndingDirectorySeparator(root) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }
}
