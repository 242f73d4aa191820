using System.Data;
using System.Net;
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace FenraNia.Base
{
    /// <summary>Helpers of the mobile pages.</summary>
    public static class MyBase
    {
        /// <summary>The links between the mobile workflow pages.</summary>
        public const string FlowMenu = "<a href=\"/mobile/web/flow/list\">To do</a> | <a href=\"/mobile/web/flow/list/query\">Search</a>";

        public static string Trim(string text) => text.Trim();

        /// <summary>The desktop page model whose job a mobile page runs, on the same request.</summary>
        public static T Desktop<T>(PageModel page) where T : PageModel
        {
            T model = ActivatorUtilities.CreateInstance<T>(page.HttpContext.RequestServices);
            model.PageContext = page.PageContext;
            return model;
        }

        /// <summary>
        /// Runs a desktop page's handler for a mobile page: the page's public values go to the desktop page's members
        /// of the same name and type, and after the handler they come back for the page's view.
        /// </summary>
        public static void Desktop<T>(PageModel page, Action<T> handler) where T : PageModel
        {
            T model = Desktop<T>(page);
            Copy(page, model);
            handler(model);
            Copy(model, page);
        }

        static void Copy(PageModel from, PageModel to)
        {
            foreach (MemberInfo member in to.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                (Type type, object value) = from.GetType().GetMember(member.Name, BindingFlags.Public | BindingFlags.Instance).FirstOrDefault() switch
                {
                    FieldInfo field => (field.FieldType, field.GetValue(from)),
                    PropertyInfo property when property.CanRead && property.GetIndexParameters().Length == 0 => (property.PropertyType, property.GetValue(from)),
                    _ => (null, null)
                };
                if (member is FieldInfo toField && toField.FieldType == type && !toField.IsInitOnly)
                    toField.SetValue(to, value);
                else if (member is PropertyInfo toProperty && toProperty.PropertyType == type && toProperty.CanWrite)
                    toProperty.SetValue(to, value);
            }
        }

        /// <summary>The departments under deptId, as flow/list/org_user_select lists them, each a group of its users' options.</summary>
        public static void ChildDepartment(StringBuilder sbDept, int deptId, string strTemp = "")
        {
            foreach (DataRow row in SqlDb.Query("SELECT DEPT_ID, DEPT_NAME FROM DEPARTMENT WHERE DEPT_PARENT = @0 ORDER BY ORDER_NO", deptId).Rows)
            {
                sbDept.Append($"<optgroup label=\"{WebUtility.HtmlEncode(strTemp + row["DEPT_NAME"])}\">{GetUserNames(Convert.ToInt32(row["DEPT_ID"]))}</optgroup>");
                ChildDepartment(sbDept, Convert.ToInt32(row["DEPT_ID"]), strTemp + "┆　　");
            }
        }

        /// <summary>The options of a department's users who may sign in.</summary>
        public static string GetUserNames(int deptId) =>
            string.Concat(SqlDb.Query("SELECT USER_ID, USER_NAME FROM USER WHERE DEPT_ID = @0 AND NOT_LOGIN <> 1 ORDER BY USER_NO, USER_NAME", deptId).Rows.Cast<DataRow>()
                .Select(row => $"<option value=\"{row["USER_ID"]}\">{WebUtility.HtmlEncode(row["USER_NAME"].ToString())}</option>"));
    }
}
