/*
 * Tests rename terms, the wmdoku mailbox list, the add-in and autoupdater downloads, zipped server
 * logs and the background refresh of proposed dossiers, each through the shared in-process back
 * end. Users are added with ApiFixture.AddUser and logged in with LoggedInClient, and names and
 * keys carry the Run number so they can be told apart from rows of other runs. Where the back end
 * caches data, the tests check the API answer and the table together: Values reads
 * winmacs.RenameTerms directly, and ApiFixture.RefreshCaches decides when a changed dossier is
 * expected to be proposed. Update tests rebuild their folders under the test's bin folder with
 * ResetDir before writing zips.
 */
using System.Net;
using Ionic.Zip;
using Newtonsoft.Json;
using Npgsql;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using Xunit;

namespace Valrarix.Api.Tests;

/// <summary>Rename terms, WM Doku mailboxes, updates, server logs and the background refresh.</summary>
[Collection("Api")]
public class ServiceJobsTests(ApiFixture api)
{
    // The program reads its folders relative to its own folder, which is this test's bin folder.
    private static readonly string AddinDir = Path.Combine(AppContext.BaseDirectory, "updates", "addin");
    /// <summary>
    /// Both folders are deleted and made again by ResetDir in the update tests, so nothing else
    /// should be kept in them.
    /// </summary>
    private static readonly string AutoupdaterDir = Path.Combine(AppContext.BaseDirectory, "updates", "autoupdater");

    // Keeps this run's rows apart from those of another run on the same database.
    private static readonly string Run = Random.Shared.Next(100, 1000).ToString();

    /// <summary>
    /// J9REN holds the right to change rename terms and J9RO does not; J9RO reading J9REN's change
    /// through getall shows that both users see the same stored terms.
    /// </summary>
    [Fact]
    public async Task RenameTermsChangeTableAndCacheTogetherAndNeedTheRight()
    {
        await ApiFixture.AddUser("J9REN", "pw9", ApiFixture.SmartMailRight, ApiFixture.ModifyRenameTermsRight);
        await ApiFixture.AddUser("J9RO", "pw9", ApiFixture.SmartMailRight);
        var client = await api.LoggedInClient("J9REN", "pw9");
        var readOnly = await api.LoggedInClient("J9RO", "pw9");

        Assert.Equal(HttpStatusCode.OK, (await ApiFixture.Post(client, "v1/wmsmartmail/renameterms/add", Pair("J9 Rechnung " + Run, "RE"))).StatusCode);
        Assert.Equal("RE", (await GetAll(readOnly))["J9 Rechnung " + Run]);
        Assert.Equal(["RE"], await Values("J9 Rechnung " + Run));

        // The body is the key alone, serialized as a JSON string.
        Assert.Equal(HttpStatusCode.OK, (await ApiFixture.Post(client, "v1/wmsmartmail/renameterms/remove", "J9 Rechnung " + Run)).StatusCode);
        Assert.False((await GetAll(client)).ContainsKey("J9 Rechnung " + Run));
        Assert.Empty(await Values("J9 Rechnung " + Run));

        // Without the right, add answers 401, and neither the table nor getall gains the term.
        Assert.Equal(HttpStatusCode.Unauthorized, (await ApiFixture.Post(readOnly, "v1/wmsmartmail/renameterms/add", Pair("J9 Mahnung " + Run, "MA"))).StatusCode);
        Assert.False((await GetAll(client)).ContainsKey("J9 Mahnung " + Run));
        Assert.Empty(await Values("J9 Mahnung " + Run));
    }

    [Fact]
    public async Task UpdateOfAnExistingKeyMovesTheTermInTableAndCache()
    {
        await ApiFixture.AddUser("J9UPD", "pw9", ApiFixture.SmartMailRight, ApiFixture.ModifyRenameTermsRight);
        var client = await api.LoggedInClient("J9UPD", "pw9");
        await ApiFixture.Post(client, "v1/wmsmartmail/renameterms/add", Pair("J9 Vertrag " + Run, "VT"));

        // The old pair exists, so the update must remove its row and leave only the new key.
        var update = new RenameTermUpdateRequest { OldKeyValuePair = Pair("J9 Vertrag " + Run, "VT"), NewKeyValuePair = Pair("J9 Kontrakt " + Run, "KT") };
        Assert.Equal(HttpStatusCode.OK, (await ApiFixture.Post(client, "v1/wmsmartmail/renameterms/update", update)).StatusCode);

        var all = await GetAll(client);
        Assert.False(all.ContainsKey("J9 Vertrag " + Run));
        Assert.Equal("KT", all["J9 Kontrakt " + Run]);
        Assert.Empty(await Values("J9 Vertrag " + Run));
        Assert.Equal(["KT"], await Values("J9 Kontrakt " + Run));
    }

    [Fact]
    public async Task UpdateOfAnUnknownKeyAddsTheNewTerm()
    {
        await ApiFixture.AddUser("J9UNK", "pw9", ApiFixture.SmartMailRight, ApiFixture.ModifyRenameTermsRight);
        var client = await api.LoggedInClient("J9UNK", "pw9");

        // The old key was never added, so the update writes only the new term.
        var update = new RenameTermUpdateRequest { OldKeyValuePair = Pair("J9 Fehlt " + Run, "FE"), NewKeyValuePair = Pair("J9 Neu " + Run, "NE") };
        Assert.Equal(HttpStatusCode.OK, (await ApiFixture.Post(client, "v1/wmsmartmail/renameterms/update", update)).StatusCode);

        Assert.Equal("NE", (await GetAll(client))["J9 Neu " + Run]);
        Assert.Equal(["NE"], await Values("J9 Neu " + Run));
    }

    [Fact]
    public async Task MailboxesAreTheActiveScanMacsUsers()
    {
        await ApiFixture.AddUser("J9MBX", "pw9", ApiFixture.SmartMailRight);
        // Four users: active, with no inactive flag (NULL), a group, and inactive; only the first
        // two are expected as mailboxes.
        foreach (var (name, group, inactive) in new (string, int, object)[] { ("A" + Run, 0, false), ("O" + Run, 0, DBNull.Value), ("G" + Run, 1, false), ("I" + Run, 0, true) })
        {
            await ApiFixture.Sql("INSERT INTO scanmacs.Benutzer (LoginKurzel, IstGruppe, IstInaktiv) VALUES (@n, @g, @i)", ("n", name), ("g", group), ("i", inactive));
        }

        var response = await ApiFixture.Post(await api.LoggedInClient("J9MBX", "pw9"), "v1/wmdoku/mailboxes");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var mailboxes = JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());
        // Only names with this run's suffix are compared, as the table can hold users from other
        // tests and runs.
        Assert.Equal(["A" + Run, "O" + Run], mailboxes.Where(m => m.EndsWith(Run)).Order());
    }

    [Fact]
    public async Task UpdatesAreServedAnonymouslyWithTheConfiguredVersion()
    {
        ResetDir(AddinDir);
        ResetDir(AutoupdaterDir);
        await File.WriteAllBytesAsync(Path.Combine(AddinDir, "addin.zip"), [1, 2, 3]);
        await File.WriteAllBytesAsync(Path.Combine(AutoupdaterDir, "autoupdater.zip"), [4, 5]);
        // The client is never logged in, so the update routes must answer without a token.
        var client = api.Factory.CreateClient();

        Assert.Equal(new Version(1, 0, 0, 0), await Read<Version>(client, "v1/wmsmartmail/addin/getlatestversion"));
        Assert.Equal(new Version(1, 0, 0, 0), await Read<Version>(client, "v1/wmsmartmail/autoupdater/getlatestversion"));
        var addin = await Read<AddinUpdate>(client, "v1/wmsmartmail/addin/update");
        Assert.Equal([1, 2, 3], addin.Data);
        // The file name is built from the version, "1.0.0.0.zip", not taken from addin.zip.
        Assert.Equal(("1.0.0.0", "1.0.0.0.zip"), (addin.Version.ToString(), addin.FileName));
        var autoupdater = await Read<AutoupdaterUpdate>(client, "v1/wmsmartmail/autoupdater/update");
        Assert.Equal([4, 5], autoupdater.Data);
        Assert.Equal("1.0.0.0.zip", autoupdater.FileName);
    }

    [Fact]
    public async Task TheNewestFileIsSentWhateverItsName()
    {
        ResetDir(AddinDir);
        var older = Path.Combine(AddinDir, "z-older.zip");
        var newer = Path.Combine(AddinDir, "a-newer.zip");
        // The older file is written last, so without the explicit times it would be the most
        // recently written; the times make a-newer.zip the newest, though z-older.zip sorts after
        // it by name.
        await File.WriteAllBytesAsync(newer, [2]);
        await File.WriteAllBytesAsync(older, [1]);
        File.SetLastWriteTime(older, DateTime.Now.AddDays(-2));
        File.SetLastWriteTime(newer, DateTime.Now.AddDays(-1));

        var update = await Read<AddinUpdate>(api.Factory.CreateClient(), "v1/wmsmartmail/addin/update");

        Assert.Equal([2], update.Data);
    }

    [Fact]
    public async Task ServerLogsAreZippedWithTheClientFiles()
    {
        await ApiFixture.AddUser("J9LOG", "pw9", ApiFixture.SmartMailRight);
        var logDir = Path.Combine(AppContext.BaseDirectory, "logs");
        Directory.CreateDirectory(logDir);
        await File.WriteAllTextAsync(Path.Combine(logDir, "j9-server.log"), "server log");
        // Each client file is a pair of its bytes and the name it should have in the archive.
        var clientFiles = new List<Tuple<byte[], string>> { new("client log"u8.ToArray(), "j9-client.log") };

        // The zip comes back as a JSON byte array, which Newtonsoft reads as a base64 string.
        var zip = await Read<byte[]>(await api.LoggedInClient("J9LOG", "pw9"), "v1/files/logs", clientFiles);

        using var archive = ZipFile.Read(new MemoryStream(zip));
        Assert.Equal("client log", Content(archive["j9-client.log"]));
        Assert.Equal("server log", Content(archive["j9-server.log"]));
    }

    [Fact]
    public async Task ADossierAddedOrChangedAfterStartIsProposedAfterTheNextRefresh()
    {
        await ApiFixture.AddUser("J9DOS", "pw9", ApiFixture.SmartMailRight, ApiFixture.LawyerDossiersRight);
        var client = await api.LoggedInClient("J9DOS", "pw9");
        var id = Guid.NewGuid();
        await ApiFixture.AddDossier("winmacs.Akten", "RegNr", id, Run + "1/26", "Huber ./. Berg", 0);
        // The dossier was inserted after startup, so nothing is proposed until the caches are
        // refreshed.
        Assert.Empty(await Propose(client, Run + "1/26"));

        // A refresh that is not forced is expected to pick up the new dossier.
        ApiFixture.RefreshCaches(false);
        Assert.Equal(id, Assert.Single(await Propose(client, Run + "1/26")).Id);

        // The reference number changes and LastChangeDate moves to now; after the next refresh the
        // dossier is found under the new number.
        await ApiFixture.Sql("UPDATE winmacs.Akten SET RegNr = @nr, LastChangeDate = @t WHERE AutoRel = @id", ("id", id), ("nr", Run + "2/26"), ("t", DateTime.Now));
        ApiFixture.RefreshCaches(false);
        Assert.Equal(id, Assert.Single(await Propose(client, Run + "2/26")).Id);

        // A closed dossier (StatusKz 1) leaves the cache.
        await ApiFixture.Sql("UPDATE winmacs.Akten SET StatusKz = 1, LastChangeDate = @t WHERE AutoRel = @id", ("id", id), ("t", DateTime.Now));
        ApiFixture.RefreshCaches(false);
        Assert.Empty(await Propose(client, Run + "2/26"));
    }

    private static async Task<List<Dossier>> Propose(HttpClient client, string referenceNumber) =>
        await Read<List<Dossier>>(client, "v1/wmsmartmail/dossiers/propose", new ProposeDto { Direction = MailDirection.Incoming, SenderAddress = "j9@example.org", ReferenceNumbers = [referenceNumber] });

    private static KeyValuePair<string, string> Pair(string key, string value) => new(key, value);

    private static Task<Dictionary<string, string>> GetAll(HttpClient client) => Read<Dictionary<string, string>>(client, "v1/wmsmartmail/renameterms/getall");

    /// <summary>
    /// On failure the message shows the route, the numeric status and the body.
    /// </summary>
    private static async Task<T> Read<T>(HttpClient client, string route, object body = null)
    {
        var response = await ApiFixture.Post(client, route, body);
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{route}: {(int)response.StatusCode} {text}");
        return JsonConvert.DeserializeObject<T>(text);
    }

    /// <summary>The values the RenameTerms table of the default context (WinMACS) holds for a key.</summary>
    private static async Task<List<string>> Values(string key)
    {
        // Reads the table directly, bypassing the back end, so a test can compare it with what
        // getall returns.
        await using var connection = new NpgsqlConnection("Host=127.0.0.1;Port=16000;Database=nexusdb;Username=rag");
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand("SELECT Inhalt FROM winmacs.RenameTerms WHERE Key = @key", connection);
        command.Parameters.AddWithValue("key", key);
        await using var reader = await command.ExecuteReaderAsync();
        var values = new List<string>();
        while (await reader.ReadAsync())
        {
            values.Add(reader.GetString(0));
        }
        return values;
    }

    /// <summary>
    /// Deletes the folder with its contents, then creates it empty.
    /// </summary>
    private static void ResetDir(string dir)
    {
        if (Directory.Exists(dir))
        {
            Directory.Delete(dir, true);
        }
        Directory.CreateDirectory(dir);
    }

    private static string Content(ZipEntry entry)
    {
        var stream = new MemoryStream();
        // ExtractWithPassword writes the entry's decompressed bytes into the stream; ToArray reads
        // them without the stream's position being reset.
        entry.ExtractWithPassword(stream, "ZIP_PASSWORD_PLACEHOLDER");
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }
}
