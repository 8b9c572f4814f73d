// Stand-in for SearchAPILib, the COM interop of Windows Search (the SYSTEMINDEX catalog),
// which does not exist on this platform. Only the members the program calls: a catalog's
// query helper that turns a user query ("store:file word ...") into the SQL text that
// Windows Search would run.
using System.Collections.Generic;

namespace SearchAPILib
{
    public interface ISearchQueryHelper
    {
        string QuerySelectColumns { get; set; }
        string GenerateSQLFromUserQuery(string pszQuery);
    }

    public class CSearchQueryHelper : ISearchQueryHelper
    {
        private readonly string catalog;
        public CSearchQueryHelper(string catalog) { this.catalog = catalog; }
        public string QuerySelectColumns { get; set; } = "\"System.ItemUrl\"";

        /// <summary>
        /// "store:x" picks the scope (file: or mapi:), every other word must be contained.
        /// </summary>
        public string GenerateSQLFromUserQuery(string pszQuery)
        {
            var terms = new List<string>();
            string scope = "";
            foreach (string word in (pszQuery ?? "").Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (word.StartsWith("store:")) scope = word.Substring(6);
                else terms.Add("CONTAINS(*,'\"" + word.Replace("'", "''").Replace("\"", "") + "*\"')");
            }
            if (scope != "") terms.Insert(0, "SCOPE='" + scope + ":'");
            string sql = "SELECT " + QuerySelectColumns + " FROM \"" + catalog + "\"..SCOPE()";
            return terms.Count == 0 ? sql : sql + " WHERE " + string.Join(" AND ", terms);
        }
    }

    public class CSearchCatalogManager
    {
        private readonly string name;
        public CSearchCatalogManager(string name) { this.name = name; }
        public CSearchQueryHelper GetQueryHelper() { return new CSearchQueryHelper(name); }
    }

    public class CSearchManager
    {
        public CSearchCatalogManager GetCatalog(string pszCatalog) { return new CSearchCatalogManager(pszCatalog); }
    }
}
