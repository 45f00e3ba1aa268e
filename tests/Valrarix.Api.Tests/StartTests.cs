/*
 * Checks API start-up through the shared ApiFixture. Without a licence, health reports
 * ServiceUnavailable and login is refused. With a licensed user, a logged-in client can call
 * keepalive, while a fresh anonymous client gets Unauthorized.
 */
using System.Net;
using Xunit;

namespace Valrarix.Api.Tests;

[Collection("Api")]
public class StartTests(ApiFixture api)
{
    [Fact]
    public void WithoutLicenceHealthAnswersUnhealthyAndLoginIsRefused()
    {
        Assert.Equal(HttpStatusCode.ServiceUnavailable, api.UnlicensedHealth);
        Assert.NotEqual(HttpStatusCode.OK, api.UnlicensedLogin);
    }

    [Fact]
    public async Task LicensedUserLogsInAndKeepsTheSessionAlive()
    {
        await ApiFixture.AddUser("START", "geheim", ApiFixture.SmartMailRight);
        var client = await api.LoggedInClient("START", "geheim");

        Assert.Equal(HttpStatusCode.OK, (await ApiFixture.Post(client, "v1/wmsmartmail/keepalive")).StatusCode);
        // A client newly created from the factory carries no session, so the same keepalive call
        // must answer Unauthorized.
        Assert.Equal(HttpStatusCode.Unauthorized, (await ApiFixture.Post(api.Factory.CreateClient(), "v1/wmsmartmail/keepalive")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await api.Factory.CreateClient().GetAsync("/healthd")).StatusCode);
    }
}
