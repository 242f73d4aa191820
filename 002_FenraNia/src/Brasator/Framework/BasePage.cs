using Brasator.FenraNia.Admin;

namespace Brasator.Framework
{
    /// <summary>
    /// The signed-in user of the current request, read in the pages' field initializers. A user that a page
    /// sets in its place holds for that request only.
    /// </summary>
    public class BasePage
    {
        public static sys_user CurrentUser
        {
            get
            {
                HttpContext context = Global.HttpContextAccessor.HttpContext;
                if (context.Items[nameof(CurrentUser)] is not sys_user user)
                    context.Items[nameof(CurrentUser)] = user = new sys_user_Manager().GetItem_fromCache(context.User.FindFirst("UserId").Value);
                return user;
            }
            set { Global.HttpContextAccessor.HttpContext.Items[nameof(CurrentUser)] = value; }
        }
    }
}
