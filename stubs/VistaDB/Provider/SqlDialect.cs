// Part of the embedded database engine's stand-in: turns the engine's T-SQL-like SQL, as this
// program sends it, into SQLite statements. Covered: [names], dbo., N'..', True/False, TOP n,
// TOP (100) PERCENT, NVarChar(MAX), CLUSTERED, [type] names, IDENTITY(seed, step) (kept by an
// insert trigger), batches split at ';' or at a new statement, INSERT without INTO, SELECT .. INTO,
// ALTER TABLE .. ADD (one or several columns), ALTER COLUMN and ADD CONSTRAINT .. PRIMARY KEY
// (the table is rebuilt), ALTER VIEW, DROP INDEX .. ON.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    internal static class SqlDialect
    {
        private const RegexOptions IC = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private const string Name = @"(""[^""]+""|\w+)";
        private static readonly Regex StatementStart = new Regex(@"\G(INSERT|CREATE|UPDATE|DELETE|ALTER\s+TABLE|ALTER\s+VIEW|DROP\s+(TABLE|INDEX|VIEW))\b", IC);

        /// <summary>Splits a batch at semicolons, and where a new statement begins without one
        /// (INSERT, CREATE, UPDATE, DELETE, ALTER TABLE/VIEW, DROP TABLE/INDEX/VIEW), outside
        /// quotes, brackets and parentheses.</summary>
        internal static List<string> Split(string sql)
        {
            var list = new List<string>();
            var sb = new StringBuilder();
            char quote = '\0';
            int depth = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '[') quote = ']';
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ';' && depth == 0) { list.Add(sb.ToString()); sb.Clear(); continue; }
                else if (depth == 0 && (i == 0 || !char.IsLetterOrDigit(sql[i - 1]) && sql[i - 1] != '_')
                    && sb.ToString().Trim().Length > 0 && StatementStart.IsMatch(sql, i)
                    && !Regex.IsMatch(sb.ToString(), @"\b(ON|FOR)\s*$", IC))
                { list.Add(sb.ToString()); sb.Clear(); }
                sb.Append(c);
            }
            list.Add(sb.ToString());
            return list.FindAll(s => s.Trim().Length > 0);
        }

        private static string Words(string s)
        {
            s = Regex.Replace(s, @"\[([^\]]*)\]", "\"$1\"");
            s = Regex.Replace(s, @"(""[^""]+""\s+)""(int|bigint|smallint|tinyint|bit|n?char|n?varchar|n?text|datetime|float|real|money|uniqueidentifier|image|varbinary)""", "$1$2", IC);
            s = Regex.Replace(s, @"\bdbo\.", "", IC);
            s = Regex.Replace(s, @"(?<![\w""])True(?![\w""])", "1", IC);
            s = Regex.Replace(s, @"(?<![\w""])False(?![\w""])", "0", IC);
            s = Regex.Replace(s, "(?<![\\w\"])N(?=\u0001)", "");
            s = Regex.Replace(s, @"\(\s*MAX\s*\)", "", IC);
            s = Regex.Replace(s, @"\b(NON)?CLUSTERED\b", "", IC);
            s = Regex.Replace(s, @"\bTOP\s*\(\s*100\s*\)\s*PERCENT\b", "", IC);
            return s;
        }

        /// <summary>Moves "TOP n" to a LIMIT at the end of its SELECT.</summary>
        private static string Top(string s)
        {
            Match m = Regex.Match(s, @"\bTOP\s*\(?\s*(\d+)\s*\)?(?!\s*PERCENT)", IC);
            if (!m.Success) return s;
            int depth = 0, end = s.Length;
            for (int i = m.Index; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')' && --depth < 0) { end = i; break; }
            }
            string rest = s.Substring(m.Index + m.Length, end - m.Index - m.Length).TrimEnd();
            return Top(s.Substring(0, m.Index) + rest + " LIMIT " + m.Groups[1].Value + s.Substring(end));
        }

        private static string Unquote(string name) { return name.Trim().Trim('"'); }

        /// <summary>The SQLite statements for one statement of the engine's SQL; the schema is read
        /// from the connection where a table must be rebuilt or created from a query.</summary>
        internal static List<string> Translate(string statement, SqliteConnection connection)
        {
            // String literals are set aside while the statement is rewritten.
            var literals = new List<string>();
            string s = Regex.Replace(statement, "'(?:[^']|'')*'", l => { literals.Add(l.Value); return "\u0001" + (literals.Count - 1) + "\u0001"; });
            Func<string, string> restore = t => Regex.Replace(t, "\u0001(\\d+)\u0001", l => literals[int.Parse(l.Groups[1].Value)]);
            s = Top(Words(s)).Trim();
            var result = new List<string>();
            Match m;
            if ((m = Regex.Match(s, @"^ALTER\s+VIEW\s+" + Name + @"\s+AS\s+(.*)$", IC)).Success)
            {
                result.Add("DROP VIEW \"" + Unquote(m.Groups[1].Value) + "\"");
                result.Add("CREATE VIEW \"" + Unquote(m.Groups[1].Value) + "\" AS " + m.Groups[2].Value);
            }
            else if ((m = Regex.Match(s, @"^DROP\s+INDEX\s+" + Name + @"\s+ON\s+" + Name + @"\s*$", IC)).Success)
                result.Add("DROP INDEX \"" + Unquote(m.Groups[1].Value) + "\"");
            else if ((m = Regex.Match(s, @"^INSERT\s+(?!INTO\b)(.*)$", IC)).Success)
                result.Add("INSERT INTO " + m.Groups[1].Value);
            else if ((m = Regex.Match(s, @"^CREATE\s+TABLE\s+" + Name + @"\s*\((.*)\)\s*$", IC)).Success)
            {
                string table = Unquote(m.Groups[1].Value);
                var triggers = new List<string>();
                List<string> defs = SplitDefs(m.Groups[2].Value);
                for (int i = 0; i < defs.Count; i++) defs[i] = Identity(table, defs[i], triggers);
                result.Add("CREATE TABLE \"" + table + "\" (" + string.Join(", ", defs) + ")");
                result.AddRange(triggers);
            }
            else if ((m = Regex.Match(s, @"^SELECT\s+(.*?)\s+INTO\s+" + Name + @"\s+(FROM\s.*)$", IC)).Success)
                result.AddRange(SelectInto(connection, Unquote(m.Groups[2].Value), restore("SELECT " + m.Groups[1].Value + " " + m.Groups[3].Value)));
            else if ((m = Regex.Match(s, @"^ALTER\s+TABLE\s+" + Name + @"\s+ALTER\s+COLUMN\s+" + Name + @"\s+(.*)$", IC)).Success)
            {
                string table = Unquote(m.Groups[1].Value), column = Unquote(m.Groups[2].Value);
                var triggers = new List<string>();
                string def = Identity(table, "\"" + column + "\" " + restore(m.Groups[3].Value), triggers);
                result.AddRange(Rebuild(connection, table, defs =>
                {
                    int i = defs.FindIndex(d => string.Equals(DefName(d), column, StringComparison.OrdinalIgnoreCase));
                    if (i < 0) throw new InvalidOperationException("Column not found: " + table + "." + column);
                    defs[i] = def;
                }));
                result.AddRange(triggers);
            }
            else if ((m = Regex.Match(s, @"^ALTER\s+TABLE\s+" + Name + @"\s+ADD\s+(CONSTRAINT\s+" + Name + @"\s+PRIMARY\s+KEY\s*\(.*\))\s*$", IC)).Success)
            {
                string constraint = m.Groups[2].Value;
                result.AddRange(Rebuild(connection, Unquote(m.Groups[1].Value), defs =>
                {
                    if (defs.Exists(d => Regex.IsMatch(d, @"\bPRIMARY\s+KEY\b", IC)))
                        throw new InvalidOperationException("Table " + Unquote(m.Groups[1].Value) + " already has a primary key.");
                    defs.Add(constraint);
                }));
            }
            else if ((m = Regex.Match(s, @"^ALTER\s+TABLE\s+" + Name + @"\s+ADD\s+(?!CONSTRAINT\b|COLUMN\b)(.*)$", IC)).Success)
            {
                foreach (string def in SplitDefs(m.Groups[2].Value))
                    result.Add("ALTER TABLE \"" + Unquote(m.Groups[1].Value) + "\" ADD COLUMN " + def);
            }
            else result.Add(s);
            return result.ConvertAll(r => restore(r));
        }

        /// <summary>Splits a list of column definitions at the commas outside parentheses and quotes.</summary>
        private static List<string> SplitDefs(string body)
        {
            var list = new List<string>();
            int depth = 0, start = 0;
            char quote = '\0';
            for (int i = 0; i < body.Length; i++)
            {
                char c = body[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ',' && depth == 0) { list.Add(body.Substring(start, i - start).Trim()); start = i + 1; }
            }
            list.Add(body.Substring(start).Trim());
            return list.FindAll(d => d.Length > 0);
        }

        private static string DefName(string def)
        {
            Match m = Regex.Match(def, @"^\s*" + Name);
            return Unquote(m.Groups[1].Value);
        }

        /// <summary>Takes IDENTITY(seed, step) out of a column definition and adds the trigger that
        /// numbers new rows; the column may then be left empty on insert.</summary>
        private static string Identity(string table, string def, List<string> triggers)
        {
            Match m = Regex.Match(def, @"\bIDENTITY\s*(\(\s*(-?\d+)\s*,\s*(-?\d+)\s*\))?", IC);
            if (!m.Success) return def;
            def = Regex.Replace(def.Remove(m.Index, m.Length), @"\bNOT\s+NULL\b", "", IC);
            string seed = m.Groups[2].Success ? m.Groups[2].Value : "1", step = m.Groups[3].Success ? m.Groups[3].Value : "1";
            triggers.Add(IdentityTrigger(table, DefName(def), seed, step));
            return def;
        }

        private static string IdentityTrigger(string table, string column, string seed, string step)
        {
            return "CREATE TRIGGER \"identity_" + table + "_" + column + "\" AFTER INSERT ON \"" + table + "\" WHEN NEW.\"" + column + "\" IS NULL BEGIN "
                + "UPDATE \"" + table + "\" SET \"" + column + "\" = COALESCE((SELECT MAX(\"" + column + "\") FROM \"" + table + "\") + " + step + ", " + seed + ") "
                + "WHERE rowid = NEW.rowid; END";
        }

        private static List<string> SchemaSql(SqliteConnection connection, string type, string table)
        {
            var list = new List<string>();
            using (var cmd = new SqliteCommand("SELECT sql FROM sqlite_master WHERE type = @type AND tbl_name = @table COLLATE NOCASE AND sql IS NOT NULL", connection))
            {
                cmd.Parameters.Add(new SqliteParameter("@type", type));
                cmd.Parameters.Add(new SqliteParameter("@table", table));
                using (SqliteDataReader r = cmd.ExecuteReader())
                    while (r.Read()) list.Add(r.GetString(0));
            }
            return list;
        }

        /// <summary>Rebuilds a table with changed definitions: a new table, its rows copied, the old
        /// one dropped, the new one renamed, then its indexes and triggers made again.</summary>
        private static List<string> Rebuild(SqliteConnection connection, string table, Action<List<string>> change)
        {
            List<string> create = SchemaSql(connection, "table", table);
            if (create.Count == 0) throw new InvalidOperationException("Table not found: " + table);
            Match m = Regex.Match(create[0], @"^CREATE\s+TABLE\s+" + Name + @"\s*\((.*)\)\s*$", IC);
            table = Unquote(m.Groups[1].Value);
            List<string> defs = SplitDefs(m.Groups[2].Value);
            change(defs);
            var columns = new List<string>();
            foreach (string d in defs)
                if (!Regex.IsMatch(d, @"^\s*(CONSTRAINT|PRIMARY|UNIQUE|CHECK|FOREIGN)\b", IC)) columns.Add("\"" + DefName(d) + "\"");
            string list = string.Join(", ", columns), temp = table + "__rebuild";
            var result = new List<string>
            {
                "CREATE TABLE \"" + temp + "\" (" + string.Join(", ", defs) + ")",
                "INSERT INTO \"" + temp + "\" (" + list + ") SELECT " + list + " FROM \"" + table + "\"",
                "DROP TABLE \"" + table + "\"",
                "PRAGMA legacy_alter_table = ON",
                "ALTER TABLE \"" + temp + "\" RENAME TO \"" + table + "\"",
                "PRAGMA legacy_alter_table = OFF"
            };
            result.AddRange(SchemaSql(connection, "index", table));
            result.AddRange(SchemaSql(connection, "trigger", table));
            return result;
        }

        /// <summary>SELECT .. INTO: a new table with the columns and declared types of the query
        /// (identity columns of the source table stay identity columns), filled by it.</summary>
        private static List<string> SelectInto(SqliteConnection connection, string table, string select)
        {
            var defs = new List<string>();
            var names = new List<string>();
            using (var cmd = new SqliteCommand(select, connection))
            using (SqliteDataReader r = cmd.ExecuteReader(System.Data.CommandBehavior.SchemaOnly))
                for (int i = 0; i < r.FieldCount; i++)
                {
                    names.Add(r.GetName(i));
                    defs.Add("\"" + r.GetName(i) + "\" " + r.GetDataTypeName(i));
                }
            var result = new List<string> { "CREATE TABLE \"" + table + "\" (" + string.Join(", ", defs) + ")", "INSERT INTO \"" + table + "\" " + select };
            Match from = Regex.Match(select, @"\bFROM\s+" + Name, IC);
            foreach (string trigger in SchemaSql(connection, "trigger", Unquote(from.Groups[1].Value)))
            {
                Match t = Regex.Match(trigger, @"SET ""([^""]+)"" = COALESCE\(.*\+ (-?\d+), (-?\d+)\)", IC);
                if (t.Success && trigger.StartsWith("CREATE TRIGGER \"identity_") && names.Exists(n => string.Equals(n, t.Groups[1].Value, StringComparison.OrdinalIgnoreCase)))
                    result.Add(IdentityTrigger(table, t.Groups[1].Value, t.Groups[3].Value, t.Groups[2].Value));
            }
            return result;
        }
    }
}
