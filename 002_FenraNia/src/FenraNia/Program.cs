using Microsoft.AspNetCore.RateLimiting;
using FenraNia.Code;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorPages(options =>
{
    // flow/form/view sends its error to main.html's message page: the alert page shows it.
    options.Conventions.AddPageRoute("/security/flow/alert", "message");
    // The archive pages that a reply to a CMS column post returns to show the post.
    options.Conventions.AddPageRoute("/office/mgmt/cms/post/read", "office/mgmt/cms/post/knowledge.shtml");
    options.Conventions.AddPageRoute("/office/mgmt/cms/post/read", "office/mgmt/cms/post/resource.shtml");
    // The refusal page, under the name that learning/new sends to as well.
    options.Conventions.AddPageRoute("/denied", "Error/AccessDenied");
    // The flow type's page, under the name that type.set.title.fields returns to after saving.
    options.Conventions.AddPageRoute("/flow/type/type_edit", "flow/workflow/type.manage.cshtml");
});
builder.Services.AddSingleton<FenraNia.CommonLocalizationService>();
// Pages redirect to URLs with their messages' text in them (Response.Redirect of ASP.NET sent it encoded): send it as UTF-8.
builder.WebHost.ConfigureKestrel(options => options.ResponseHeaderEncodingSelector = _ => System.Text.Encoding.UTF8);
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options =>
    {
        options.LoginPath = "/login";
        // The pages read the user from the session too: a sign-in that outlives its session is ended.
        options.Events.OnValidatePrincipal = context =>
        {
            if (context.HttpContext.Session.GetString("UserId") == null)
                context.RejectPrincipal();
            return Task.CompletedTask;
        };
    });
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
builder.Services.Configure<AppSetting>(builder.Configuration.GetSection("AppSetting"));
builder.Services.AddHostedService<Brasator.FenraNia.Office.MeetingJobScheduler>();
builder.Services.AddSingleton<Brasator.WkHtmlToPdf.Contracts.IConverter, Brasator.WkHtmlToPdf.Converter>();

var app = builder.Build();

SqlDb.ConnectionString = app.Configuration.GetConnectionString("Default");
SqlDb.CreateDatabase(Path.Combine(app.Environment.ContentRootPath, "db"));
Global.HttpContextAccessor = app.Services.GetRequiredService<IHttpContextAccessor>();
Global.Logger = app.Logger;
Global.blDebug = app.Environment.IsDevelopment();
Global.RootPath = Path.GetFullPath(app.Configuration["RootPath"], app.Environment.ContentRootPath);
ConfigService.Configuration = app.Configuration;
Directory.CreateDirectory(Global.RootPath);
Global.strModelsPath = Path.GetRelativePath(Global.RootPath, Path.Combine(app.Environment.ContentRootPath, "models")) + "/";
Global.xmlPlan.Load(Path.Combine(app.Environment.ContentRootPath, "models", "plan.xml"));

// Kestrel has no server variables; REMOTE_ADDR comes from the connection, as IIS gives it.
app.Use((context, next) =>
{
    context.Features.Set<IServerVariablesFeature>(new ServerVariables(context));
    return next(context);
});
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Global.RootPath) });
// The images that the pages name, shipped beside the program.
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(app.Environment.ContentRootPath, "static")) });
// The pages name page X as X.html, and /main.html?default_page=X.html&... as page X with the rest of the query.
app.Use((context, next) =>
{
    HttpRequest request = context.Request;
    if (request.Path == "/main.html")
    {
        request.Path = "/" + request.Query["default_page"];
        request.QueryString = QueryString.Create(request.Query.Where(pair => pair.Key != "default_page"));
    }
    if (request.Path.Value.EndsWith(".html"))
        request.Path = request.Path.Value[..^".html".Length];
    return next(context);
});
app.UseRouting();
app.UseRateLimiter();
app.UseSession();
app.UseAuthentication();
app.UseAuthorization();
app.MapRazorPages();
app.MapPost("/FenraNia/FlowAPI/form/view", FlowAPI.FormView);

app.Run();

class ServerVariables(HttpContext context) : IServerVariablesFeature
{
    public string this[string variableName]
    {
        get => variableName == "REMOTE_ADDR" ? context.Connection.RemoteIpAddress?.ToString() : null;
        set { }
    }
}
