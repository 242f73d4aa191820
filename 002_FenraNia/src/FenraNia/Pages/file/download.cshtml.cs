/*
 * Serves a stored file to a signed-in user. The id from the route or query string looks up a
 * sys_file row that is not deleted, and its file_path, joined to Global.RootPath, is streamed back
 * as application/octet-stream under its file_name; an unknown or deleted id gives 404.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Pages.file
{
    /// <summary>A stored file (a sys_file row) under its own name.</summary>
    [Authorize]
    public class downloadModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intFileId { get; set; }

        public IActionResult OnGet()
        {
            DataTable dtbFile = SqlDb.Query("SELECT file_name, file_path FROM sys_file WHERE id = @0 AND deleted = 0", intFileId);
            if (dtbFile.Rows.Count == 0)
                return NotFound();
            return PhysicalFile(Path.Combine(Global.RootPath, dtbFile.Rows[0]["file_path"].ToString()), "application/octet-stream", dtbFile.Rows[0]["file_name"].ToString());
        }
    }
}
