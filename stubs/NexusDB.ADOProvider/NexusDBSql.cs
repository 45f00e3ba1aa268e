// Stand-in for the NexusDB SQL engine's own dialect: rewrites only what is NexusDB's own into PostgreSQL
// (#TABLES, set $SQL$...;, IGNORE CASE, the type names GUID/DATETIME/NVARCHAR/ShortString/BYTE, guid'...' literals).
using System.Text.RegularExpressions;

namespace NexusDB.ADOProvider
{
    /// <summary>
    /// Rewrites a statement by regular expressions in two passes: first over the whole text, then
    /// over the pieces between quoted strings and names; null or empty text comes back as given.
    /// </summary>
    internal static class NexusDBSql
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        private static readonly Regex OptimizerSetting = new(@"\bset\s+\$SQL\$\w+\s*=\s*[^;]*;", Options);
        private static readonly Regex GuidLiteral = new(@"\bguid\s*'([^']*)'", Options);
        private static readonly Regex Quoted = new(@"('(?:[^']|'')*'|""(?:[^""]|"""")*"")", Options);
        private static readonly Regex Tables = new(@"#TABLES\b", Options);
        private static readonly Regex IgnoreCase = new(@"\s+IGNORE\s+CASE\b", Options);
        private static readonly Regex TypeName = new(@"\b(GUID|DATETIME|NVARCHAR|ShortString|BYTE)\b", Options);

        private const string TablesView = "(SELECT table_name::text COLLATE public.nexus_ci AS table_name FROM information_schema.tables" +
                                          " WHERE table_schema = current_schema()) AS nexus_tables";

        public static string ToPostgres(string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }

            sql = OptimizerSetting.Replace(sql, "");
            sql = GuidLiteral.Replace(sql, "'$1'::uuid");

            // only outside string literals and quoted names
            var parts = Quoted.Split(sql);
            for (var i = 0; i < parts.Length; i += 2)
            {
                var part = Tables.Replace(parts[i], TablesView);
                part = IgnoreCase.Replace(part, "");
                parts[i] = TypeName.Replace(part, m => m.Value.ToUpperInvariant() switch
                {
                    "GUID" => "uuid",
                    "DATETIME" => "timestamp",
                    "BYTE" => "smallint",
                    _ => "varchar"
                });
            }

            return string.Concat(parts);
        }
    }
}
