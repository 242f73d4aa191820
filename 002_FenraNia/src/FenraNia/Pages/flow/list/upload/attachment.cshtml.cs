/*
 * Handles attachment upload and removal for a run. OnPost inserts a T_ATTACHMENT row for each
 * file, saves the file in the run's attach folder as "<attachId>_<name>", appends the id and name
 * to the run's lists in flow_run, and returns the new ids. OnPostRemove lets only the run's
 * starter remove an attachment listed on that run. The file is moved rather than deleted, to a
 * place chosen by GetAttachIsBackup, and IsWithinFolder checks that the source and target paths
 * stay inside their folders.
 */
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using FenraNia.Code;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Filters;

namespace FenraNia.Pages.flow.list.upload;

/// <summary>
/// Both limits work out to 8 GiB: 8 × 1024 × 1024 × 1024 bytes.
/// </summary>
[ValidateAntiForgeryToken]
[RequestSizeLimit(8L * 1024L * 1024L * 1024L)]
[RequestFormLimits(MultipartBodyLengthLimit = 8L * 1024L * 1024L * 1024L)]
[Authorize]
public class attachmentModel : PageModel
{
    #region 接收数据
    [BindProperty(Name = "id", SupportsGet = true)]
    public long longRunId { get; set; }

    [BindProperty(Name = "item_id", SupportsGet = true)]
    public string strItemId { get; set; }
    #endregion

    #region 声明

    private long intStep;
    private string strResponse;
    #endregion

    #region FileUpload
    public ActionResult OnPost(IList<IFormFile> uploadFiles)
    {
        // CreateDirectory does nothing when the folder already exists.
        string strPath = GeneralTool.GetAttachPath(0, longRunId, 0);
        Directory.CreateDirectory(strPath);
        foreach (IFormFile file in uploadFiles)
        {
            // The insert and LAST_INSERT_ID run in one call, so the id belongs to this row. A null
            // item id is stored as "", and Path.GetFileName drops any directory part of the
            // client's file name.
            long intAttachId = Convert.ToInt64(SqlDb.Scalar("INSERT INTO T_ATTACHMENT (RUN_ID, ITEM_ID, ATTACH_CLASS, ATTACH_NAME, USER_ID) VALUES (@0, @1, @2, @3, @4); SELECT LAST_INSERT_ID()",
                longRunId, strItemId ?? "", FenraNia.Data.TAttachmentService.CLASS_OA, Path.GetFileName(file.FileName), SystemValue.StrLoginUserID));
            // Example: id 57 and "plan.pdf" give "57_plan.pdf". strPath is joined by plain
            // concatenation, so it must already end with a separator.
            string strName = intAttachId + "_" + Path.GetFileName(file.FileName);
            using (FileStream stream = System.IO.File.Create(strPath + strName))
                file.CopyTo(stream);
            // COALESCE lets the first append work on NULL lists. For id 57 the lists gain "57,"
            // and "57_plan.pdf*".
            SqlDb.Execute("UPDATE flow_run SET ATTACHMENT_ID = CONCAT(COALESCE(ATTACHMENT_ID, ''), @0, ','), ATTACHMENT_NAME = CONCAT(COALESCE(ATTACHMENT_NAME, ''), @1, '*') WHERE RUN_ID = @2",
                intAttachId, strName, longRunId);
            // The response becomes, for example, "57,58,"; with no files it stays null.
            strResponse += intAttachId + ",";
        }
        return Content(strResponse);
    }
    #endregion

    #region OnPostRemove 删除附件
    public ActionResult OnPostRemove()
    {
        // The attachment id and file name both come from the query string.
        deleteSingleAttach(Request.Query["attach"],
            Request.Query["file"]);

        // strResponse is null after a move, or holds the refusal message when permission is
        // denied.
        return Content(strResponse);
    }
    #endregion


    #region deleteSingleAttach 删除单个附件

    private void deleteSingleAttach(string attachmentId, string fileName)
    {
        string oldFilePath, pathString;
        string newFileName;

        long oldRunId;
        int isBackup;
        bool bolPermission;

        DataTable dtbDataSource;
        SystemValue.DataBase.ReadData("T_FLOW_RUN", "BEGIN_USER, ATTACHMENT_ID, ATTACHMENT_NAME", " RUN_ID = " + longRunId, out dtbDataSource);

        bolPermission = false;

        // Only the run's starter qualifies, and only for an id found in the run's comma-separated
        // ATTACHMENT_ID list by chkFindInSet.
        if (Convert.ToInt32(dtbDataSource.Rows[0]["BEGIN_USER"]) == UserPurview.GetLoginUserId(this.HttpContext))
        {
            if (Convert.ToString(dtbDataSource.Rows[0]["ATTACHMENT_ID"]).Length > 0 &&
                StringTool.chkFindInSet(attachmentId, Convert.ToString(dtbDataSource.Rows[0]["ATTACHMENT_ID"])) == true)
            {
                bolPermission = true;
            }
        }

        // An id that parses to 0 is refused in the same way as a missing permission.
        if (bolPermission == false || GeneralTool.StrToInt(attachmentId) == 0)
        {
            strResponse = "您没有删除该附件的权限";
            return;
        }

        SystemValue.DataBase.ReadData("T_ATTACHMENT", "*", " ATTACH_ID = " + GeneralTool.StrToInt(attachmentId), out dtbDataSource);

        oldRunId = GeneralTool.StrToInt(Convert.ToString(dtbDataSource.Rows[0]["RUN_ID"]));
        // The folder comes from the attachment row's own SORT_ID and RUN_ID, not from the id in
        // the request.
        oldFilePath = GeneralTool.GetAttachPath(
                GeneralTool.StrToInt(Convert.ToString(dtbDataSource.Rows[0]["SORT_ID"])),
                oldRunId,
                0);

        isBackup = GeneralTool.GetAttachIsBackup(
                GeneralTool.StrToInt(Convert.ToString(dtbDataSource.Rows[0]["SORT_ID"])),
                oldRunId);

        // 当文件不存在时，将抛出异常
        if (IsWithinFolder(oldFilePath, fileName) && System.IO.File.Exists(oldFilePath + fileName) == true)
        {
            if (isBackup == 0)
            {
                //@ 2007.3.28 修正 附件被直接删除；修改为带后缀.$$$
                typLib.FileManage.MoveFile(oldFilePath + fileName, oldFilePath + fileName + ".$$$");
                // The target is the old path plus the file name plus
                // GeneralTool.GetNamePath(oldRunId). The move below starts from the ".$$$" name.
                newFileName = oldFilePath + fileName + GeneralTool.GetNamePath(oldRunId);
            }
            else
            {
                // Otherwise the target folder is SetConfig.strFlowDataPath plus GetNamePath. The
                // method returns without moving anything if the name would leave that folder.
                pathString = SetConfig.strFlowDataPath + GeneralTool.GetNamePath(oldRunId);
                if (!IsWithinFolder(pathString, fileName))
                {
                    return;
                }
                if (System.IO.Directory.Exists(pathString) == false)
                {
                    System.IO.Directory.CreateDirectory(pathString);
                }
                newFileName = pathString + fileName;
            }

            // An existing file at the target is removed first, because File.Move throws when the
            // destination exists.
            if (System.IO.File.Exists(newFileName) == true)
            {
                System.IO.File.Delete(newFileName);
            }

            // 将物理文件移动到新位置
            if (!System.IO.Directory.Exists(Path.GetDirectoryName(newFileName)))
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(newFileName));

            if (System.IO.File.Exists(newFileName) == true)
                System.IO.File.Delete(newFileName);

            // The source has the ".$$$" suffix only when isBackup is 0, matching the rename above.
            System.IO.File.Move(oldFilePath + fileName + (isBackup == 0 ? ".$$$" : ""), newFileName);
        }

        return;
    }

    /// <summary>
    /// Resolves the folder to a full path ending in a separator; if it does not end in one, its
    /// parent is used, so "/data/a" becomes "/data/". Then folder + fileName must resolve under
    /// that base, ignoring case. For example, "/data/run/" with "../x" resolves to "/data/x" and
    /// returns false. An empty folder means the current directory, and an ArgumentException returns
    /// false.
    /// </summary>
    private static bool IsWithinFolder(string folder, string fileName)
    {
        try
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." + Path.DirectorySeparatorChar : folder);
            if (!Path.EndsInDirectorySeparator(basePath))
            {
                basePath = (Path.GetDirectoryName(basePath) ?? basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath((folder ?? string.Empty) + fileName);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        catch (ArgumentException)
        {
            return false;
        }
    }
    #endregion

    #region GetItemData
    /// <summary>
    /// Reads column ITEM_&lt;itemId&gt; from the run's first T_FLOW_DATA row into itemData; a run
    /// without rows makes Rows[0] throw.
    /// </summary>
    private void GetItemData(long runId, string itemId, ref string itemData)
    {
        SystemValue.DataBase.ReadData("T_FLOW_DATA", "*", " RUN_ID = " + runId, out DataTable dtbDataSource);
        itemData = Convert.ToString(dtbDataSource.Rows[0]["ITEM_" + itemId]);
        return;
    }
    #endregion
}
