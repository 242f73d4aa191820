/*
 * Signs users in with an account and password, and signs them out. A POST checks the pair against
 * users, with the password hashed by SHA2 with 256 bits inside the query. On a match it issues a
 * cookie carrying the user id under several claim types, copies the id, department, role and admin
 * flag into session keys under several names, and redirects only to a local URL.
 */
using System.Data;
using System.Security.Claims;
using FenraNia.Code;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages
{
    [AllowAnonymous]
    public class loginModel : PageModel
    {
        private readonly IStringLocalizer<loginModel> _stringLocalizer;
        private readonly IWebHostEnvironment _webHostEnvironment;
        public loginModel(IStringLocalizer<loginModel> stringLocalizer, IWebHostEnvironment webHostEnvironment)
        {
            _stringLocalizer = stringLocalizer;
            _webHostEnvironment = webHostEnvironment;
        }

        [BindProperty]
        public string strAccount { get; set; }
        [BindProperty]
        public string strPassword { get; set; }
        [BindProperty(SupportsGet = true)]
        public string ReturnUrl { get; set; }

        public string strMessage = "";

        public void OnGet()
        {
        }

        public async Task<IActionResult> OnPostAsync()
        {
            // Null inputs are turned into empty strings before they reach the query parameters.
            DataTable dtbUser = SqlDb.Query("SELECT u.*, d.Name AS DeptName FROM users u JOIN departments d ON d.DepartmentId = u.DepartmentId WHERE u.Account = @0 AND u.Password = SHA2(@1, 256)", strAccount ?? "", strPassword ?? "");
            if (dtbUser.Rows.Count == 0)
            {
                strMessage = _stringLocalizer["The user name or the password is wrong."];
                return Page();
            }
            DataRow row = dtbUser.Rows[0];
            string strUserId = row["UserId"].ToString();
            string strDeptId = row["DepartmentId"].ToString();
            // Boolean.ToString gives "True" or "False", so the admin keys below hold those words
            // and the manager key maps "True" to Y and anything else to N.
            string strIsAdmin = Convert.ToBoolean(row["IsAdmin"]).ToString();

            // The user id goes under Name, Sid and a custom UserId claim; the new-meeting page
            // reads Sid and the flow query page reads UserId, so all of them must keep the same
            // value.
            Claim[] claims = {
                new Claim(ClaimTypes.Name, strUserId),
                new Claim(ClaimTypes.Sid, strUserId),
                new Claim("UserId", strUserId),
                new Claim("DomainName", row["DomainName"].ToString()),
                new Claim("AppPath", _webHostEnvironment.ContentRootPath)
            };
            // With no scheme named, SignInAsync uses the application's default sign-in scheme.
            await HttpContext.SignInAsync(new ClaimsPrincipal(new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme)));

            Dictionary<string, string> session = new Dictionary<string, string>
            {
                ["UserId"] = strUserId,
                ["strUserId"] = strUserId,
                ["user-id"] = strUserId,
                ["login-user-id"] = strUserId,
                ["UserName"] = row["Name"].ToString(),
                ["DeptId"] = strDeptId,
                ["strUserDepartmentId"] = strDeptId,
                ["DeptName"] = row["DeptName"].ToString(),
                ["strUserRoleId"] = row["RoleId"].ToString(),
                ["strUserIsDepartmentManager"] = strIsAdmin == "True" ? "Y" : "N",
                ["IsPostCmsManage"] = strIsAdmin,
                ["IsAddCmsPost"] = strIsAdmin,
                ["IsOrgManage"] = strIsAdmin
            };
            foreach (KeyValuePair<string, string> item in session)
                HttpContext.Session.SetString(item.Key, item.Value);

            // A ReturnUrl that is missing or not local falls back to the site root, so login never
            // redirects to another host.
            return LocalRedirect(Url.IsLocalUrl(ReturnUrl) ? ReturnUrl : "/");
        }

        public async Task<IActionResult> OnPostLogoutAsync()
        {
            // The session is cleared before the cookie is removed, and RedirectToPage with no page
            // name reloads this login page.
            HttpContext.Session.Clear();
            await HttpContext.SignOutAsync();
            return RedirectToPage();
        }
    }
}
