using System.Security.Claims;

namespace Brasator.FenraNia.Code
{
    public class Department
    {
        public int intId;
        public string strName;

        /// <summary>The department, or null when there is none of that id.</summary>
        public static Department getDeptById(ClaimsPrincipal user, int intId)
        {
            object objName = SqlDb.Scalar("SELECT Name FROM departments WHERE DepartmentId = @0", intId);
            return objName == null ? null : new Department { intId = intId, strName = objName.ToString() };
        }
    }
}
