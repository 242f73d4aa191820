/*
 * Builds the signed-in Person from the request's UserId claim and reads the login name from the
 * users table's Account column. Without that claim, getObject gives null.
 */
namespace Brasator.FenraNia.Base
{
    /// <summary>The person signed in on a request.</summary>
    public class Person
    {
        public long? UserId { get; set; }
        public string UserLoginName { get; set; }

        /// <summary>The signed-in person, or null.</summary>
        public static Person getObject(HttpContext context)
        {
            string strUserId = context.User.FindFirst("UserId")?.Value;
            if (strUserId == null)
                return null;
            return new Person { UserId = long.Parse(strUserId), UserLoginName = Convert.ToString(SqlDb.Scalar("SELECT Account FROM users WHERE UserId = @0", strUserId)) };
        }

        /// <summary>
        /// Unlike getObject, this has no null check, so a request without a UserId claim throws.
        /// </summary>
        public static long getPersonId(HttpContext context)
        {
            return long.Parse(context.User.FindFirst("UserId").Value);
        }
    }
}
