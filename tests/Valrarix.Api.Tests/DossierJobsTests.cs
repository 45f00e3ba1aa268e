/*
 * Integration tests that drive the API over HTTP against one shared set of seeded dossiers, users,
 * reference numbers and separators. Every test first awaits the same seeding task, so the inserts
 * and cache loads run once per process and in a fixed order. Read logs in, posts, checks for 200
 * and parses the body. Ids keeps only the dossiers seeded here, so rows from other tests in the
 * shared collection don't upset the assertions. Tests that change licence flags on the shared
 * fixture put them back in a finally block.
 */
using System.Net;
using Newtonsoft.Json;
using Ninject;
using Valrarix.Api.Caches;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Services;
using Valrarix.Api.Types;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using Valrarix.GlobalConstants;
using Xunit;

namespace Valrarix.Api.Tests;

/// <summary>
/// Log in, own password, propose, search, notary prefixes and separators on dossiers this class puts into
/// the database once; the caches get them through the program's own refresh (CacheService's nightly full refresh and
/// the notary prefix load of the cache start).
/// </summary>
[Collection("Api")]
public class DossierJobsTests(ApiFixture api)
{
    /// <summary>
    /// Fresh ids each run, so these rows never clash with data left in the database and Ids can
    /// pick them out.
    /// </summary>
    private static readonly Guid Active1 = Guid.NewGuid();
    private static readonly Guid Active2 = Guid.NewGuid();
    private static readonly Guid Closed = Guid.NewGuid();
    private static readonly Guid Notary = Guid.NewGuid();
    /// <summary>
    /// Static, so every test instance in the class awaits the same seeding task.
    /// </summary>
    private static Task _seeded;

    /// <summary>
    /// The first caller starts SeedOnce and later callers await that same task; if the seed fails,
    /// the task stays faulted and every later test rethrows that failure.
    /// </summary>
    private static Task Seed() => _seeded ??= SeedOnce();

    private static async Task SeedOnce()
    {
        // P7ALL has the notary right and P7LAW does not; the notary and separator tests rest on
        // this difference.
        await ApiFixture.AddUser("P7ALL", "pw7", ApiFixture.SmartMailRight, ApiFixture.LawyerDossiersRight, ApiFixture.NotaryDossiersRight);
        await ApiFixture.AddUser("P7LAW", "pw7", ApiFixture.SmartMailRight, ApiFixture.LawyerDossiersRight);
        await ApiFixture.AddDossier("winmacs.Akten", "RegNr", Active1, "7701/24", "Pfeffer ./. Zimt", 0);
        await ApiFixture.AddDossier("winmacs.Akten", "RegNr", Active2, "7702/24", "Pfeffer ./. Anis", 0);
        // The last argument is 1 only for Closed, which propose and search leave out while
        // propose-all and search-all find it.
        await ApiFixture.AddDossier("winmacs.Akten", "RegNr", Closed, "7703/24", "Nelke ./. Anis", 1);
        await ApiFixture.AddDossier("winmacs.Notarakten", "RegisterNr", Notary, "7704/24", "Muskat Grundstueck", 0);
        // Gives the notary dossier the prefix P, so the prefix list contains P and a search for
        // P7704/24 resolves to it.
        await ApiFixture.Sql("UPDATE winmacs.Notarakten SET NotariatNr = 'P' WHERE AutoRel = @id", ("id", Notary));
        // Ties a mail address to Active2 alone; propose matches it although the test sends it in
        // different case, and search finds it by the fragment @mandant-p7.
        await ApiFixture.Sql("INSERT INTO winmacs.UnteraktenMandanten (Aktenlink, Email, LastChangeDate) VALUES (@id, 'anis@mandant-p7.de', @t)", ("id", Active2), ("t", DateTime.Now));
        // Gives external reference numbers to Active1 (MasterArt 0) and to the notary dossier
        // (MasterArt 1), for propose's ExternalReferenceNumbers and the notary search.
        await ApiFixture.Sql("INSERT INTO ragshared.Aktenzeichen (AutoRel, MasterArt, MasterLink, AZArt, AZ, LastChangeDate) VALUES (@a, 0, @id, 10, 'AG P7 C 1/24', @t), (@b, 1, @n, 10, 'AG P7 N 2/24', @t)",
            ("a", Guid.NewGuid()), ("id", Active1), ("b", Guid.NewGuid()), ("n", Notary), ("t", DateTime.Now));
        // The three separator rows give '-' for notaries and '/' and '.' for the other dossier
        // kinds, as the separator test expects.
        await ApiFixture.Sql("INSERT INTO winmacs.NotariateStammdaten (NotariatNr, AktenNr_Trennzeichen1) VALUES ('P', '-')");
        await ApiFixture.Sql("INSERT INTO winmacs.Stammdaten (AktenNr_Trennzeichen1) VALUES ('/')");
        await ApiFixture.Sql("INSERT INTO insomacs.Stammdaten (AktenNr_Trennzeichen1) VALUES ('.')");

        // The caches load only after all inserts; loading them earlier would leave out the seeded
        // rows.
        ApiFixture.RefreshCaches(true);
        NotaryPrefixCache.Init();
    }

    private async Task<T> Read<T>(string user, string route, object body = null)
    {
        await Seed();
        // A new login runs on each call, so each request carries the token of the user named.
        var response = await ApiFixture.Post(await api.LoggedInClient(user, "pw7"), route, body);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var text = await response.Content.ReadAsStringAsync();
        // A string result is the raw body; any other type is parsed from JSON.
        return typeof(T) == typeof(string) ? (T)(object)text : JsonConvert.DeserializeObject<T>(text);
    }

    /// <summary>
    /// Sorting makes the comparison ignore the order the API returns.
    /// </summary>
    private static Guid[] Ids(IEnumerable<Dossier> dossiers) =>
        dossiers.Select(d => d.Id).Where(id => id == Active1 || id == Active2 || id == Closed || id == Notary).Order().ToArray();

    private static Guid[] Ids(params Guid[] ids) => ids.Order().ToArray();

    [Fact]
    public async Task WrongPasswordIsRefusedWith401()
    {
        await Seed();
        // Anonymous client with a wrong password for a user that exists.
        var response = await ApiFixture.Post(api.Factory.CreateClient(), "v1/auth", ApiFixture.NewLogin("P7LAW", "falsch"));

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task SmartMailNeedsTheLicenceAndTheRightDirectOrThroughAGroup()
    {
        await Seed();
        // A user with no rights, so the first login is refused.
        var user = await ApiFixture.AddUser("P7GRP", "pw7");
        var anonymous = api.Factory.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await ApiFixture.Post(anonymous, "v1/auth", ApiFixture.NewLogin("P7GRP", "pw7"))).StatusCode);

        var group = Guid.NewGuid();
        // The right is granted to the group, not to the user: Benutzer holds the group id.
        await ApiFixture.Sql("INSERT INTO winmacs.Benutzer_Gruppen (Gruppelink, BenutzerLink) VALUES (@g, @u)", ("g", group), ("u", user));
        await ApiFixture.Sql("INSERT INTO winmacs.Benutzer_Rechte (AutoRel, Benutzer, Recht) VALUES (@a, @g, @r)", ("a", Guid.NewGuid()), ("g", group), ("r", ApiFixture.SmartMailRight));
        Assert.Equal(HttpStatusCode.OK, (await ApiFixture.Post(anonymous, "v1/auth", ApiFixture.NewLogin("P7GRP", "pw7"))).StatusCode);

        // The fixture is shared, so the flag is restored in finally even if the assertion throws.
        api.License.LicensedSmartMail = false;
        try
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await ApiFixture.Post(anonymous, "v1/auth", ApiFixture.NewLogin("P7GRP", "pw7"))).StatusCode);
        }
        finally
        {
            api.License.LicensedSmartMail = true;
        }
    }

    [Fact]
    public async Task AFullLicencePoolRefusesTheNextUser()
    {
        await Seed();
        // P7ALL logs in before the maximum drops to 0; the next login by another user is then
        // refused with the pool message.
        await api.LoggedInClient("P7ALL", "pw7");
        var maxUsers = api.License.LicensedSmartMailMaxUsers;
        api.License.LicensedSmartMailMaxUsers = 0;
        try
        {
            var response = await ApiFixture.Post(api.Factory.CreateClient(), "v1/auth", ApiFixture.NewLogin("P7LAW", "pw7"));

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Contains("Lizenzpool ausgeschöpft", await response.Content.ReadAsStringAsync());
        }
        finally
        {
            api.License.LicensedSmartMailMaxUsers = maxUsers;
        }
    }

    [Fact]
    public async Task OwnDatabasePasswordIsHandedOutDecrypted()
    {
        // The endpoint returns the stored password as a bare body, equal to the one given to
        // AddUser.
        Assert.Equal("pw7", await Read<string>("P7LAW", "v1/raguserpassword"));
    }

    [Fact]
    public async Task ProposeFindsActiveDossiersByReferenceNumberExternalNumberAndSender()
    {
        var dossiers = await Read<List<Dossier>>("P7ALL", "v1/wmsmartmail/dossiers/propose", new ProposeDto
        {
            Direction = MailDirection.Incoming,
            SenderAddress = "Anis@Mandant-P7.de",
            ReferenceNumbers = ["7701/24", "7703/24"],
            ExternalReferenceNumbers = ["AG P7 C 1/24"]
        });

        // Closed is left out although 7703/24 is sent; Active2 comes only through its sender
        // address.
        Assert.Equal(Ids(Active1, Active2), Ids(dossiers));
        Assert.Equal(DossierMailTableLinkType.ReferenceNumber, dossiers.First(d => d.Id == Active1).MailTableLinkType);
        Assert.Equal(DossierMailTableLinkType.UnteraktenMandanten_EMail, dossiers.First(d => d.Id == Active2).MailTableLinkType);

        // An incoming mail without a sender address is still proposed by its reference number.
        var withoutSender = await Read<List<Dossier>>("P7ALL", "v1/wmsmartmail/dossiers/propose", new ProposeDto { Direction = MailDirection.Incoming, ReferenceNumbers = ["7701/24"] });
        Assert.Equal(Ids(Active1), Ids(withoutSender));
    }

    [Fact]
    public async Task ProposeAllFindsTheClosedDossierThatProposeLeavesOut()
    {
        var dto = new ProposeDto { Direction = MailDirection.Outgoing, ReferenceNumbers = ["7703/24"] };

        // The same request returns nothing from propose and Closed from propose-all.
        Assert.Empty(Ids(await Read<List<Dossier>>("P7ALL", "v1/wmsmartmail/dossiers/propose", dto)));
        Assert.Equal(Ids(Closed), Ids(await Read<List<Dossier>>("P7ALL", "v1/wmsmartmail/dossiers/propose-all", dto)));
    }

    [Fact]
    public async Task SearchFindsByReferenceNumberCaseWordsAndAddressFragment()
    {
        Assert.Equal(Ids(Active1), Ids(await Read<List<Dossier>>("P7LAW", "v1/wmsmartmail/dossiers/search", "7701/24")));
        // The words match in any order: Pfeffer ./. Anis has both words, while Pfeffer ./. Zimt
        // and Nelke ./. Anis each lack one.
        Assert.Equal(Ids(Active2), Ids(await Read<List<Dossier>>("P7LAW", "v1/wmsmartmail/dossiers/search", "anis pfeffer")));
        Assert.Equal(Ids(Active2), Ids(await Read<List<Dossier>>("P7LAW", "v1/wmsmartmail/dossiers/search", "@mandant-p7")));
    }

    [Fact]
    public async Task SearchAllSearchesAllDossiersLive()
    {
        Assert.Equal(Ids(Closed), Ids(await Read<List<Dossier>>("P7LAW", "v1/wmsmartmail/dossiers/search-all", "7703/24")));
        // Unlike search, search-all also returns Closed.
        Assert.Equal(Ids(Active2, Closed), Ids(await Read<List<Dossier>>("P7LAW", "v1/wmsmartmail/dossiers/search-all", "anis")));
    }

    [Fact]
    public async Task AReferenceNumberWithRegexCharactersIsSearchedLiterally()
    {
        // The opening bracket would start a regex group; read literally, it matches no dossier,
        // and Read still requires a 200.
        Assert.Empty(Ids(await Read<List<Dossier>>("P7ALL", "v1/wmsmartmail/dossiers/search-all", "7704(1/24")));
    }

    [Fact]
    public async Task NotaryDossiersNeedTheNotaryRightInTheToken()
    {
        Assert.Empty(Ids(await Read<List<Dossier>>("P7LAW", "v1/wmsmartmail/dossiers/search", "muskat")));
        Assert.Empty(Ids(await Read<List<Dossier>>("P7LAW", "v1/wmsmartmail/dossiers/search-all", "muskat")));
        // Neither the case words nor the external number reach a notary dossier without the notary
        // right.
        Assert.Empty(Ids(await Read<List<Dossier>>("P7LAW", "v1/wmsmartmail/dossiers/search", "AG P7 N 2/24")));
        // The lookup without the notary prefix keeps to the user's dossier types too.
        Assert.Empty(Ids(await Read<List<Dossier>>("P7LAW", "v1/wmsmartmail/dossiers/search", "7704/24")));
        Assert.Empty(Ids(await Read<List<Dossier>>("P7LAW", "v1/wmsmartmail/dossiers/propose", new ProposeDto { Direction = MailDirection.Outgoing, ReferenceNumbers = ["7704/24"] })));
        Assert.Equal(Ids(Notary), Ids(await Read<List<Dossier>>("P7ALL", "v1/wmsmartmail/dossiers/search", "AG P7 N 2/24")));
        // With the notary right, the prefix before the register number selects the notary dossier
        // and is returned in NotaryPrefix.
        var dossier = Assert.Single(await Read<List<Dossier>>("P7ALL", "v1/wmsmartmail/dossiers/search", "P7704/24"), d => d.Id == Notary);
        Assert.Equal("P", dossier.NotaryPrefix);
    }

    [Fact]
    public async Task WmSafeguardLoadsAReadOnlyAndAFullEntryForOneDossierAndShowsOnlyThatDossier()
    {
        await Seed();
        // Turned on only for this test, because the access entries below narrow what the search
        // returns.
        api.License.LicensedWmSafeguard = true;
        try
        {
            await ApiFixture.AddUser("P7SG", "pw7", ApiFixture.SmartMailRight, ApiFixture.LawyerDossiersRight);
            // Two entries for Active1, one read-only and one full; P7SG then sees Active1 alone,
            // although pfeffer also matches Active2.
            await ApiFixture.Sql("INSERT INTO winmacs.BenutzerMasterZugriffsrechte (AutoRel, MasterArt, MasterLink, Benutzer, NurLesend, LastChangeDate) VALUES (@a, 0, @id, 'P7SG', true, @t), (@b, 0, @id, 'P7SG', false, @t)",
                ("a", Guid.NewGuid()), ("b", Guid.NewGuid()), ("id", Active1), ("t", DateTime.Now));
            // A right through the Referat reaches that Referat's dossiers alone.
            var referat = Guid.NewGuid();
            await ApiFixture.AddUser("P7RF", "pw7", ApiFixture.SmartMailRight, ApiFixture.LawyerDossiersRight);
            // Active2 goes into Referat R7, and P7RF's entry (MasterArt 2) points at that Referat,
            // so P7RF sees only Active2.
            await ApiFixture.Sql("UPDATE winmacs.Akten SET Referat = 'R7' WHERE AutoRel = @id", ("id", Active2));
            await ApiFixture.Sql("INSERT INTO winmacs.Referate (AutoRel, ReferatNr) VALUES (@r, 'R7')", ("r", referat));
            await ApiFixture.Sql("INSERT INTO winmacs.BenutzerMasterZugriffsrechte (AutoRel, MasterArt, MasterLink, Benutzer, NurLesend, LastChangeDate) VALUES (@a, 2, @r, 'P7RF', false, @t)",
                ("a", Guid.NewGuid()), ("r", referat), ("t", DateTime.Now));
            // The load the cache start runs.
            var cacheType = typeof(CacheService).Assembly.GetType("Valrarix.Api.Interfaces.IWmSafeGuardMasterAccessCacheAdmin")!;
            ((IBaseCacheAdmin<WmSafeGuardMasterDossierInfo>)DI.Kernel.Get(cacheType)).Init();

            Assert.Equal(Ids(Active1), Ids(await Read<List<Dossier>>("P7SG", "v1/wmsmartmail/dossiers/search", "pfeffer")));
            Assert.Equal(Ids(Active2), Ids(await Read<List<Dossier>>("P7RF", "v1/wmsmartmail/dossiers/search", "pfeffer")));
        }
        finally
        {
            api.License.LicensedWmSafeguard = false;
        }
    }

    [Fact]
    public async Task NotaryPrefixesAreListedForTheNotaryLicence()
    {
        // P7LAW lacks the notary right, yet the prefix list still contains P.
        Assert.Contains("P", await Read<List<string>>("P7LAW", "v1/wmsmartmail/dossiers/notaryprefixes"));
    }

    [Fact]
    public async Task RegisterNumberSeparatorsFollowTheDossierRights()
    {
        // The list follows the user's dossier rights: P7LAW gets no '-', and P7ALL gets '-'
        // between '/' and '.'.
        Assert.Equal(['/', '.'], await Read<List<char>>("P7LAW", "v1/wmsmartmail/dossiers/register-number-separators"));
        Assert.Equal(['/', '-', '.'], await Read<List<char>>("P7ALL", "v1/wmsmartmail/dossiers/register-number-separators"));
    }
}
