using Microsoft.AspNetCore.RateLimiting;
using FenraNia.Code;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http.Features;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorPages();
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options => options.LoginPath = "/login");
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();
builder.Services.AddLocalization();
builder.Services.AddRateLimiter(options => options.AddFixedWindowLimiter("openEndpoints", limiter =>
{
    limiter.PermitLimit = 100;
    limiter.Window = TimeSpan.FromMinutes(1);
}));
builder.Services.AddHttpClient();
builder.Services.AddHttpContextAccessor();

var app = builder.Build();

SqlDb.ConnectionString = app.Configuration.GetConnectionString("Default");
SqlDb.CreateDatabase(Path.Combine(app.Environment.ContentRootPath, "db"));

// Kestrel has no server variables; REMOTE_ADDR comes from the connection, as IIS gives it.
app.Use((context, next) =>
{
    context.Features.Set<IServerVariablesFeature>(new ServerVariables(context));
    return next(context);
});
app.UseRouting();
app.UseRateLimiter();
app.UseAuthentication();
app.UseAuthorization();
app.UseSession();
app.MapRazorPages();

app.Run();

class ServerVariables(HttpContext context) : IServerVariablesFeature
{
    public string this[string variableName]
    {
        get => variableName == "REMOTE_ADDR" ? context.Connection.RemoteIpAddress?.ToString() : null;
        set { }
    }
}
