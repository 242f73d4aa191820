namespace Brasator.FenraNia.Base
{
    /// <summary>The signed-in person of a request.</summary>
    public class Person
    {
        public long? UserId { get; set; }

        /// <summary>The signed-in person, or null for a guest.</summary>
        public static Person getObject(HttpContext context)
        {
            return long.TryParse(context.User.FindFirst("UserId")?.Value, out long id) ? new Person { UserId = id } : null;
        }

        public static long getPersonId(HttpContext context)
        {
            return getObject(context)?.UserId ?? 0L;
        }
    }
}
