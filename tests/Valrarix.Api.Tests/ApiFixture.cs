/*
 * Starts one in-process back end for every test class in the "Api" collection and gives those
 * classes helpers that write straight into PostgreSQL and talk to the back end over HTTP.
 * InitializeAsync empties four schemas and binds the License instance into DI.Kernel before the
 * WebApplicationFactory is built. It then records how /health and a login answer while that
 * licence grants nothing, turns the licence flags on in place, and polls until /health is OK.
 * Tests then seed rows with AddUser, AddDossier and Sql, force cache refreshes through
 * RefreshCaches, and call the API through LoggedInClient, whose client carries the token from the
 * login.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Npgsql;
using System.Reflection;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Models.Authentication;
using Valrarix.Api.Services;
using Valrarix.Components.DependencyInjection;
using Valrarix.GlobalConstants;
using Xunit;

namespace Valrarix.Api.Tests;

/// <summary>
/// Starts the back end once in-process against the local PostgreSQL of stubs/NexusDB.ADOProvider, first with a
/// licence that holds nothing, then with the licence the test grants, and waits until /health is healthy.
/// </summary>
public class ApiFixture : IAsyncLifetime
{
    /// <summary>
    /// Right ids that AddUser writes into winmacs.Benutzer_Rechte.Recht; a user without
    /// ModifyRenameTermsRight, for example, is answered 401 by renameterms/add in ServiceJobsTests.
    /// </summary>
    public static readonly Guid SmartMailRight = new("E7B4AAA5-B3E8-47B7-99C6-FC8BBC2218D1");
    public static readonly Guid ModifyRenameTermsRight = new("E562D539-4768-49CE-881D-4F1E7B5A2F3F");
    public static readonly Guid LawyerDossiersRight = new("8B50D014-BB2A-45D8-B1C8-CB4400B36B83");
    public static readonly Guid NotaryDossiersRight = new("6C097112-A5D9-4E2B-9DB4-986695F6D188");

    /// <summary>
    /// ImportTests.Rows and ServiceJobsTests.Values repeat this string literally, so a change here
    /// must be made there as well.
    /// </summary>
    private const string ConnectionString = "Host=127.0.0.1;Port=16000;Database=nexusdb;Username=rag";

    /// <summary>
    /// The same instance is bound as a constant in DI.Kernel, so setting its flags later changes
    /// what the back end sees without a second Rebind.
    /// </summary>
    public LicenseInfo License { get; } = new();
    public WebApplicationFactory<Program> Factory { get; private set; }
    /// <summary>
    /// Both statuses are taken while License still holds only its defaults, before InitializeAsync
    /// sets any flag.
    /// </summary>
    public HttpStatusCode UnlicensedHealth { get; private set; }
    public HttpStatusCode UnlicensedLogin { get; private set; }

    public async Task InitializeAsync()
    {
        // 013 writes its stylesheets below the user's data folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("api-tests").FullName);
        // Every table of these schemas is truncated before the back end starts, so each run begins
        // with no users, dossiers or import rows, and tests must seed what they read.
        foreach (var schema in new[] { "winmacs", "insomacs", "ragshared", "scanmacs" })
        {
            await Sql($"DO $$ DECLARE t record; BEGIN FOR t IN SELECT tablename FROM pg_tables WHERE schemaname = '{schema}' LOOP EXECUTE 'TRUNCATE {schema}.' || quote_ident(t.tablename); END LOOP; END $$");
        }

        // This must come before the factory is created, so that the back end resolves this License
        // and not another binding.
        DI.Kernel.Rebind<ILicenseInfo>().ToConstant(License);
        Factory = new WebApplicationFactory<Program>();
        var client = Factory.CreateClient();
        UnlicensedHealth = (await client.GetAsync("/health")).StatusCode;
        UnlicensedLogin = (await Post(client, "v1/auth", NewLogin("nobody", "x"))).StatusCode;

        // The flags are set on the object already bound in DI.Kernel, so no rebinding is needed
        // after the unlicensed checks.
        License.LicensedWinMacsLawyerDossiers = true;
        License.LicensedWinMacsNotaryDossiers = true;
        License.LicensedInsoMacs = true;
        License.LicensedScanMacs = true;
        License.LicensedSmartMail = true;
        License.LicensedSmartMailMaxUsers = 100;
        // Polls every 500 ms; if /health is still not OK after 120 seconds, the Assert fails and
        // so does every test in the collection.
        var until = DateTime.Now.AddSeconds(120);
        while ((await client.GetAsync("/health")).StatusCode != HttpStatusCode.OK)
        {
            Assert.True(DateTime.Now < until, "the back end did not get healthy");
            await Task.Delay(500);
        }
    }

    public Task DisposeAsync()
    {
        // Factory is still null if InitializeAsync failed before creating it.
        Factory?.Dispose();
        return Task.CompletedTask;
    }

    public static async Task Sql(string sql, params (string Name, object Value)[] parameters)
    {
        await using var connection = new NpgsqlConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>Inserts a user of the default context (WinMACS) whose password is stored as the RacSys programs store it.</summary>
    public static async Task<Guid> AddUser(string name, string password, params Guid[] rights)
    {
        var id = Guid.NewGuid();
        // SuperAdmin is false, so the user can reach only what the rights inserted below grant;
        // the password is stored through EncryptDelphi, not as a hash.
        await Sql("INSERT INTO winmacs.Benutzer (AutoRel, LoginKurzel, Passwort, SuperAdmin) VALUES (@id, @name, @pw, false)",
            ("id", id), ("name", name), ("pw", EncryptionService.EncryptDelphi(password)));
        foreach (var right in rights)
        {
            await Sql("INSERT INTO winmacs.Benutzer_Rechte (AutoRel, Benutzer, Recht) VALUES (@a, @u, @r)", ("a", Guid.NewGuid()), ("u", id), ("r", right));
        }
        return id;
    }

    /// <summary>Inserts a dossier into a case table such as winmacs.Akten, changed now.</summary>
    public static Task AddDossier(string table, string numberColumn, Guid id, string number, string sache, short statusKz) =>
        Sql($"INSERT INTO {table} (AutoRel, {numberColumn}, Sache, wegen, SBRA, SBintern, StatusKz, LastChangeDate) VALUES (@id, @nr, @s, 'Vertrag', 'RA', 'SB', @st, @t)",
            ("id", id), ("nr", number), ("s", sache), ("st", statusKz), ("t", DateTime.Now));

    /// <summary>
    /// The refresh the CacheService loop runs every Caches:RefreshIntervalCachesSec (forced: its full refresh), called at once.
    /// </summary>
    public static void RefreshCaches(bool forceRefresh) =>
        typeof(CacheService).GetMethod("RefreshCaches", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [forceRefresh]);

    /// <summary>The login the client sends: the password hashed with a salt of its own.</summary>
    public static UserLogin NewLogin(string name, string password)
    {
        var salt = HashingService.CreateSalt(24);
        return new UserLogin
        {
            Username = name,
            Password = HashingService.CreateHash(password, salt, 24, 100000),
            Salt = salt,
            VendorId = VendorIds.Valrarix,
            ApplicationId = ApplicationIds.Smartmail
        };
    }

    /// <summary>
    /// A null body is sent as an empty string with the JSON content type, not as the JSON text
    /// null.
    /// </summary>
    public static Task<HttpResponseMessage> Post(HttpClient client, string route, object body = null) =>
        client.PostAsync(route, new StringContent(body == null ? "" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));

    /// <summary>Logs the user in and gives a client that sends its token.</summary>
    public async Task<HttpClient> LoggedInClient(string name, string password)
    {
        // Each call makes a new client and logs in again, so clients of different users never
        // share an Authorization header.
        var client = Factory.CreateClient();
        var response = await Post(client, "v1/auth", NewLogin(name, password));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The response body is taken as the token and set unparsed as the whole Authorization
        // value, with no scheme in front.
        client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", await response.Content.ReadAsStringAsync());
        return client;
    }
}

/// <summary>
/// Every class marked [Collection("Api")] shares the single ApiFixture instance, and xUnit does not
/// run tests of one collection in parallel.
/// </summary>
[CollectionDefinition("Api")]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}
