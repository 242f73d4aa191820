namespace FenraNia.Code
{
    /// <summary>The session of a request, as sign-in filled it.</summary>
    public class SessionService(HttpContext context)
    {
        public string GetString(string strKey)
        {
            return context.Session.GetString(strKey);
        }
    }
}
