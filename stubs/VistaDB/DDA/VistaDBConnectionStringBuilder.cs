// Stand-in for the embedded database engine's connection string builder (VistaDB.Provider): reads the database file
// name from "Data Source".
using System.Data.Common;

namespace VistaDB.Provider
{
    public class VistaDBConnectionStringBuilder : DbConnectionStringBuilder
    {
        public VistaDBConnectionStringBuilder()
        {
        }

        public VistaDBConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource
        {
            get { object value; return TryGetValue("Data Source", out value) ? (string)value : null; }
            set { this["Data Source"] = value; }
        }
    }
}
