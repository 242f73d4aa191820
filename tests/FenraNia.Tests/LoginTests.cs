/*
 * Covers signing in, a refused password, the redirect of anonymous requests to the login page, and
 * signing out. The tests read status codes and Location headers, so the clients must return
 * redirects instead of following them.
 */
using System.Net;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class LoginTests(WebFactory web)
    {
        [Fact]
        public async Task SignInOpensIndexWithAreaLinks()
        {
            HttpClient client = web.Anonymous();
            HttpResponseMessage response = await WebFactory.PostForm(client, "/login", new() { ["strAccount"] = "admin", ["strPassword"] = "admin123" });
            // A good sign-in answers with a redirect to the site root.
            Assert.Equal("/", response.Headers.Location.ToString());

            string html = await client.GetStringAsync("/");
            Assert.Contains("Administrator, Administration", html);
            Assert.Contains("href=\"/office/news\"", html);
            Assert.Contains("href=\"/flow/list\"", html);
        }

        [Fact]
        public async Task WrongPasswordIsRefusedWithMessage()
        {
            HttpClient client = web.Anonymous();
            HttpResponseMessage response = await WebFactory.PostForm(client, "/login", new() { ["strAccount"] = "user", ["strPassword"] = "admin123" });
            // A refused sign-in answers 200 with the message instead of a redirect, and the client
            // stays signed out.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("The user name or the password is wrong.", await response.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/")).StatusCode);
        }

        [Fact]
        public async Task AnonymousRequestIsSentToLogin()
        {
            HttpResponseMessage response = await web.Anonymous().GetAsync("/");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.StartsWith("http://localhost/login?ReturnUrl=", response.Headers.Location.ToString());
        }

        [Fact]
        public async Task SignOutEndsTheSignIn()
        {
            HttpClient client = await web.SignIn("user", "user123");
            // The logout handler is posted with the root page's token; afterwards the root
            // redirects again, so the sign-in no longer holds.
            HttpResponseMessage response = await WebFactory.PostForm(client, "/login?handler=logout", new(), "/");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/")).StatusCode);
        }
    }
}
