using System.Security.Claims;
using Brasator.FenraNia.Data;

namespace FenraNia.Controllers
{
    /// <summary>The EF Core context for work outside a request, such as the meeting notices.</summary>
    public static class ContextFactory
    {
        public static HRMDbContext CreateFlowDbContext(ClaimsPrincipal user)
        {
            return new HRMDbContext(SQLConn.HRMDbContext());
        }
    }
}
