// Part of the embedded database engine's stand-in: turns the engine's T-SQL-like SQL, as this
// program sends it, into SQLite statements.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    internal static class SqlDialect
    {
        /// <summary>Splits a batch at semicolons outside quotes and brackets.</summary>
        internal static List<string> Split(string sql)
        {
            var list = new List<string>();
            var sb = new StringBuilder();
            char quote = '\0';
            foreach (char c in sql)
            {
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '[') quote = ']';
                else if (c == ';') { list.Add(sb.ToString()); sb.Clear(); continue; }
                sb.Append(c);
            }
            list.Add(sb.ToString());
            return list.FindAll(s => s.Trim().Length > 0);
        }

        /// <summary>Applies f to the text outside string literals.</summary>
        private static string OutsideLiterals(string sql, Func<string, string> f)
        {
            var parts = Regex.Split(sql, "('(?:[^']|'')*')");
            for (int i = 0; i < parts.Length; i += 2) parts[i] = f(parts[i]);
            return string.Concat(parts);
        }

        internal static List<string> Translate(string sql, SqliteConnection connection)
        {
            var result = new List<string>();
            foreach (string statement in Split(sql))
                result.Add(OutsideLiterals(statement, Words));
            if (result.Count == 0) result.Add("SELECT 0 WHERE 0");
            return result;
        }

        private static string Words(string s)
        {
            s = Regex.Replace(s, @"\[([^\]]*)\]", "\"$1\"");
            s = Regex.Replace(s, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"(?<![\w""])True(?![\w""])", "1", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"(?<![\w""])False(?![\w""])", "0", RegexOptions.IgnoreCase);
            return s;
        }
    }
}
