using FenraNia.Code;

namespace FenraNia
{
    public static class Dept
    {
        public static string GetDeptName(long intDeptId, string strLanguageId)
        {
            return Convert.ToString(SqlDb.Scalar("SELECT Name FROM departments WHERE DepartmentId = @0", intDeptId));
        }
    }
}
