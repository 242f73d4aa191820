using System.Data.Common;

namespace FenraNia.Pages.office.mgmt.cms.post
{
    // The members that this folder's partial page classes call.

    public partial class newModel
    {
        bool NoPermission() => string.IsNullOrEmpty(User.Identity?.Name);

        bool MoveAttachments(string strTempGuid, string strSaveGuid, DbConnection conn) => AppHelper.MoveAttachments(User.Identity.Name, strTempGuid, strSaveGuid);
    }

    public partial class queryModel
    {
        bool NoPermission() => string.IsNullOrEmpty(User.Identity?.Name);
    }

    public partial class readModel
    {
        bool NoPermission() => string.IsNullOrEmpty(User.Identity?.Name);

        /// <summary>Where the archive pages (knowledge.shtml, resource.shtml) are: beside this page, whose other routes they are.</summary>
        string ws_workstation => "";
    }

    public partial class upload_imageModel
    {
        bool NoPermission() => string.IsNullOrEmpty(User.Identity?.Name);

        /// <summary>The URL of the upload folder, "../upload" from this page.</summary>
        string ws_attach => Server.VirtualPath("../upload");

        WebServer Server => new WebServer(Request);
    }

    public partial class editModel
    {
        /// <summary>The user's post (position): users hold none here.</summary>
        string GetUserPostId() => "";

        /// <summary>The user's department as a ToPublish names it (D{id}).</summary>
        string GetAllUserPostDepartmentId() => "D" + HttpContext.Session.GetString("DeptId");
    }
}
