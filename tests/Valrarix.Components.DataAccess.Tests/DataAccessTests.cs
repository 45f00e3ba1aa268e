using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.GlobalTypes;
using Valrarix.Components.IniFileAccess;
using Xunit;

namespace Valrarix.Components.DataAccess.Tests
{
    public class DataAccessTests : IDisposable
    {
        /// <summary>
        /// When the environment variable is unset the port falls back to 16000; being static, it is
        /// read once per test run.
        /// </summary>
        private static readonly string Port = Environment.GetEnvironmentVariable("NEXUSDB_PGPORT") ?? "16000";
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own directory.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("racsys").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Writes the text as a file with the given name into the test directory, overwriting any
        /// existing file of that name, and returns its full path.
        /// </summary>
        private string WriteIni(string name, string text)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        // Written the way people write INI files: mixed case, blanks around '=', comments.
        private string RootIni() => WriteIni("racsys.ini",
            "; RacSys test installation\n[applicationversion]\nWinMacs = 5.1\n" +
            $"[DATABASE]\n serverappdb = 127.0.0.1 \nPortAppDb={Port}\nAliasAppDb=\"DataAccessTests\"\n");

        [Fact]
        public void ParametrizedInsertAndSelectRoundTripWithTypedValues()
        {
            using var access = new RagDataAccess(RootIni());
            var connection = access.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.AppDb);
            // The INI gives the alias in mixed case and in quotes, yet the connection must report
            // it upper-cased and unquoted.
            Assert.Equal("DATAACCESSTESTS", connection.Database);

            connection.ExecuteNonQuery("DROP TABLE IF EXISTS RoundTrip; CREATE TABLE RoundTrip (AutoRel GUID NOT NULL PRIMARY KEY, " +
                "MasterArt INT, Postempfaenger BOOL, LastChangeDate DATETIME, Sache NVARCHAR(100), StatusKz BYTE)");
            var id = Guid.NewGuid();
            var when = new DateTime(2024, 5, 17, 9, 30, 12);
            // Parameters bind by name, so :Post and :Changed reach Postempfaenger and
            // LastChangeDate through their position in the VALUES list, not through the column
            // names.
            connection.ExecuteNonQuery("INSERT INTO RoundTrip VALUES (:AutoRel, :MasterArt, :Post, :Changed, :Sache, :StatusKz)",
                [new RagRequestParam("AutoRel", DbType.Guid, id), new RagRequestParam("MasterArt", DbType.Int32, 2),
                 new RagRequestParam("Post", DbType.Boolean, true), new RagRequestParam("Changed", DbType.DateTime, when),
                 new RagRequestParam("Sache", DbType.String, "Müller ./. Meier"), new RagRequestParam("StatusKz", DbType.Byte, (byte)1)]);

            // Rows[0] relies on the query returning the row just inserted under the generated id.
            var row = connection.LoadDataTable(connection.CreateParametrizedCommand(
                "set $SQL$NO_HASH_JOIN = 1; SELECT * FROM RoundTrip WHERE AutoRel = :AutoRel", new RagRequestParam("AutoRel", DbType.Guid, id))).Rows[0];

            Assert.Equal(id, row.Field<Guid>("AutoRel"));
            Assert.Equal(2, row.Field<int>("MasterArt"));
            Assert.True(row.Field<bool>("Postempfaenger"));
            Assert.Equal(when, row.Field<DateTime>("LastChangeDate"));
            Assert.Equal("Müller ./. Meier", row.Field<string>("Sache"));
            Assert.Equal((byte)1, row.Field<byte>("StatusKz"));
        }

        [Fact]
        public void TableExistsSeesTablesOfItsOwnDatabaseOnly()
        {
            using var access = new RagDataAccess(RootIni());
            var connection = access.GetNexusDbConnection(RagProduct.WinMacs);
            connection.ExecuteNonQuery("DROP TABLE IF EXISTS SeitenDatenLinks; CREATE TABLE SeitenDatenLinks (PID GUID)");

            Assert.True(connection.TableExists("SeitenDatenLinks"));
            Assert.False(connection.TableExists("NoSuchTable"));
        }

        [Fact]
        public void MemoryTableWrittenThroughOneConnectionIsReadThroughAnother()
        {
            using var writer = new RagDataAccess(RootIni());
            using var reader = new RagDataAccess(RootIni());
            // Both instances read the same INI but ask for different products with MemoryShared:
            // WinMacs writes and InsoMacs reads. A successful read therefore shows that the memory
            // table is shared across instances and products.
            var write = writer.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.MemoryShared);
            write.ExecuteNonQuery("DROP TABLE IF EXISTS RenameTermsCache; CREATE TABLE RenameTermsCache (Key VARCHAR(240) NOT NULL, Inhalt VARCHAR(240) NOT NULL); " +
                "CREATE INDEX IX_RenameTermsCache_Key ON RenameTermsCache (Key IGNORE CASE)");
            // This uses the RagRequestParam overload that takes no DbType.
            write.ExecuteNonQuery("INSERT INTO RenameTermsCache VALUES (:Key, :Inhalt)", [new RagRequestParam("Key", "AZ"), new RagRequestParam("Inhalt", "Aktenzeichen")]);

            var read = reader.GetNexusDbConnection(RagProduct.InsoMacs, RagDbAliasType.MemoryShared);
            Assert.Equal("Aktenzeichen", read.LoadDataTable("SELECT Inhalt FROM RenameTermsCache").Rows[0].Field<string>("Inhalt"));
        }

        [Fact]
        public void LinkedIniOfAnotherProductIsRefused()
        {
            // The linked file declares WinMacs under ApplicationVersion even though the root links
            // it under InsoMacs, so constructing RagRacSysIniFiles must fail with a "product
            // mismatch" message.
            WriteIni("insomacs.ini", "[ApplicationVersion]\nWinMacs=5.1\n[Database]\nServerAppDb=127.0.0.1\n");
            var root = WriteIni("racsys.ini", "[ApplicationVersion]\nWinMacs=5.1\n[LinkedRacSysIni]\nInsoMacs=insomacs.ini\n[Database]\nServerAppDb=127.0.0.1\n");

            var e = Assert.Throws<RagIniFileException>(() => new RagRacSysIniFiles(root));
            Assert.Contains("product mismatch", e.Message);
        }

        [Fact]
        public async Task ConnectionUsedFromAnotherThreadIsRefused()
        {
            using var access = new RagDataAccess(RootIni());
            var connection = access.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.Memory);

            // Task.Run executes the query on a thread-pool thread rather than the test thread that
            // obtained the connection, so the call must throw RagDataAccessException.
            await Assert.ThrowsAsync<RagDataAccessException>(() => Task.Run(() => connection.ExecuteScalar("SELECT count(*) FROM #TABLES")));
        }
    }
}
