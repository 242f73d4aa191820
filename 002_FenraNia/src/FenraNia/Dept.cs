using FenraNia.Code;

namespace FenraNia
{
    public static class Dept
    {
        public static string GetDeptName(long intDeptId, string strLanguageId)
        {
            return Convert.ToString(SqlDb.Scalar("SELECT Name FROM departments WHERE DepartmentId = @0", intDeptId));
        }

        /// <summary>The names of the departments in a comma-separated id list.</summary>
        public static string GetDeptNames(string strDeptIds)
        {
            return Convert.ToString(SqlDb.Scalar("SELECT GROUP_CONCAT(Name ORDER BY DepartmentId SEPARATOR ', ') FROM departments WHERE FIND_IN_SET(DepartmentId, @0)", strDeptIds));
        }
    }
}
