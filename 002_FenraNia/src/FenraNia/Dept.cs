using FenraNia.Code;

namespace FenraNia
{
    public static class Dept
    {
        public static string GetDeptName(long intDeptId, string strLanguageId)
        {
            return Convert.ToString(SqlDb.Scalar("SELECT Name FROM departments WHERE DepartmentId = @0", intDeptId));
        }

        /// <summary>The names of the departments in a comma-separated id list, in id order, joined by strSeparator.</summary>
        public static string GetDeptNames(string strDeptIds, string strSeparator = ", ")
        {
            return Convert.ToString(SqlDb.Scalar("SELECT GROUP_CONCAT(Name ORDER BY DepartmentId SEPARATOR @1) FROM departments WHERE FIND_IN_SET(DepartmentId, @0)", strDeptIds, strSeparator));
        }
    }
}
