using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using MySqlConnector;
using Xunit;

namespace FenraNia.Tests
{
    /// <summary>
    /// The program as it is joined, on a fresh MariaDB database of its own.
    /// </summary>
    public class WebFactory : WebApplicationFactory<Program>
    {
        const string MariaDb = "Server=127.0.0.1;Port=3306;User ID=fenrania;Password=fenrania;";
        static readonly string Database = Environment.GetEnvironmentVariable("FENRANIA_TEST_DB") ?? "fenrania_test";
        public static readonly string RootPath = Directory.CreateTempSubdirectory("fenrania-").FullName;

        public WebFactory()
        {
            using MySqlConnection conn = new MySqlConnection(MariaDb);
            conn.Open();
            new MySqlCommand("DROP DATABASE IF EXISTS " + Database, conn).ExecuteNonQuery();
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("ConnectionStrings:Default", MariaDb + "Database=" + Database);
            builder.UseSetting("RootPath", RootPath);
            builder.ConfigureServices(services => services.AddTransient<IStartupFilter, LoopbackClient>());
        }

        /// <summary>The test server's requests have no remote address; a browser's on this machine has the loopback one.</summary>
        class LoopbackClient : IStartupFilter
        {
            public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
            {
                app.Use((context, nextMiddleware) =>
                {
                    context.Connection.RemoteIpAddress ??= IPAddress.Loopback;
                    return nextMiddleware(context);
                });
                next(app);
            };
        }

        public HttpClient Anonymous() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        public static string Token(string html) =>
            Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

        /// <summary>Gets the page (or the one named by from), then posts the form with its antiforgery token.</summary>
        public static async Task<HttpResponseMessage> PostForm(HttpClient client, string url, Dictionary<string, string> fields, string from = null)
        {
            string html = await client.GetStringAsync(from ?? url);
            fields["__RequestVerificationToken"] = Token(html);
            return await client.PostAsync(url, new FormUrlEncodedContent(fields));
        }

        /// <summary>Gets the page, then posts its form whose action holds action as a browser sends it: the form's own inputs
        /// (its token among them; checkboxes only when given) with the fields given in their place.</summary>
        public static async Task<HttpResponseMessage> SendForm(HttpClient client, string url, string action, Dictionary<string, string> fields)
        {
            Match form = Regex.Match(await client.GetStringAsync(url), "<form [^>]*action=\"([^\"]*" + Regex.Escape(action) + "[^\"]*)\"[^>]*>(.*?)</form>", RegexOptions.Singleline);
            foreach (Match input in Regex.Matches(form.Groups[2].Value, "<input [^>]*>"))
            {
                string Attribute(string strName) => WebUtility.HtmlDecode(Regex.Match(input.Value, " " + strName + "=\"([^\"]*)\"").Groups[1].Value);
                if (Attribute("type") != "checkbox")
                    fields.TryAdd(Attribute("name"), Attribute("value"));
            }
            return await client.PostAsync(WebUtility.HtmlDecode(form.Groups[1].Value), new FormUrlEncodedContent(fields));
        }

        public Task<HttpClient> SignIn(string account, string password) => SignIn(this, account, password);

        /// <summary>Signs in to app, which may be this factory with other settings.</summary>
        public static async Task<HttpClient> SignIn(WebApplicationFactory<Program> app, string account, string password)
        {
            HttpClient client = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            await PostForm(client, "/login", new() { ["strAccount"] = account, ["strPassword"] = password });
            return client;
        }
    }

    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<WebFactory>
    {
    }
}
