using System.Data.Common;
using FenraNia.Component;

namespace FenraNia.Pages.office.mgmt.cms.learning
{
    // The members that this folder's partial page classes call.

    public partial class indexModel
    {
        bool NoPermission() => string.IsNullOrEmpty(User.Identity?.Name);

        string ws_sql_command_timeout => "30";

        /// <summary>Where the site's pages are: this site.</summary>
        string ws_workstation => "";

        /// <summary>Links to the pages of the list, counted from 0.</summary>
        void BuildPager(string strTotalItems, long intPage)
        {
            long intPages = (Convert.ToInt64(strTotalItems) + PageSize - 1) / PageSize;
            strPager = string.Join(" ", Enumerable.Range(0, (int)intPages).Select(i => i == intPage ? $"<b>{i + 1}</b>" : $"<a href=\"?pager={i}\">{i + 1}</a>"));
        }
    }

    public partial class deleteModel
    {
        string ws_workstation => "";
    }

    /// <summary>
    /// A post's files are kept under GetStorageRoot()/{machine}/stores/{Digits(hex10[0..2])}/{hex10[0..2]}/{hex10[2..]}/{edit id},
    /// hex10 the post id in ten hex digits; "temps" in place of "stores" for files not yet saved.
    /// </summary>
    public partial class editModel
    {
        bool NoPermission()
        {
            clsUserInfo objUserInfo = new();
            return !objUserInfo.GetIsAdmin(User) && !objUserInfo.GetIsSysMgmt(User);
        }

        /// <summary>This machine, as a UNC path names it.</summary>
        string ws_machine => @"\\" + Environment.MachineName;

        string GetStorageRoot() => Path.Combine(Global.RootPath, "storage");

        /// <summary>The number that the hex digits make, in decimal digits.</summary>
        string Digits(string strHex) => Convert.ToInt32(strHex, 16).ToString();

        string GetParam(string strName) => Request.Query[strName];

        public string Hex10 => intPostId.ToString("x10");

        string StoreFolder() => GetStorageRoot() + "/" + ws_machine.Substring(2) + "/stores/" + Digits(Hex10.Substring(0, 2)) + "/" + Hex10.Substring(0, 2) + "/" + Hex10.Substring(2);

        /// <summary>Moves the files that the user uploaded under the edit id into the post's store folder of that id.</summary>
        bool MoveAttachments(string strTempGuid, string strSaveGuid, DbConnection conn) => AppHelper.MoveAttachments(User.Identity.Name, strTempGuid, strSaveGuid, StoreFolder() + "/" + strTempGuid);

        /// <summary>The post's stored files: (edit id, file name) each.</summary>
        public IEnumerable<string[]> StoredFiles() => Directory.Exists(StoreFolder())
            ? Directory.GetFiles(StoreFolder(), "*", SearchOption.AllDirectories).Select(f => new[] { Path.GetFileName(Path.GetDirectoryName(f)), Path.GetFileName(f) })
            : [];
    }
}
