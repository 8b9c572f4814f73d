using System;
using System.Configuration;
using System.Configuration.Provider;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using VistaDB.DDA;
using VistaDB.Provider;
using VistaDB.Web.AspNetTables;

namespace VistaDB.Web
{
    /// <summary>
    /// Shared helpers of the providers: configuration, database access and name matching.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Gets the application name used when the configuration gives none: the web application's
        /// virtual path, or the program's name outside a web host.
        /// </summary>
        public static string GetDefaultAppName()
        {
            string name = HostingEnvironment.ApplicationVirtualPath;

            if(String.IsNullOrEmpty(name))
                name = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);

            return String.IsNullOrEmpty(name) ? "/" : name;
        }

        /// <summary>
        /// Gets the named connection string of the configuration.
        /// </summary>
        public static VistaDBConnectionStringBuilder GetConnectionString(string connectionStringName)
        {
            if(String.IsNullOrEmpty(connectionStringName))
                throw new ProviderException("The attribute 'connectionStringName' is missing or empty.");

            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[connectionStringName];

            if(settings == null || String.IsNullOrEmpty(settings.ConnectionString))
                throw new ProviderException("The connection name '" + connectionStringName + "' was not found in the applications configuration or the connection string is empty.");

            return new VistaDBConnectionStringBuilder(settings.ConnectionString);
        }

        /// <summary>
        /// Opens the database that the connection string names (|DataDirectory| is the application's
        /// data folder), creating the file and the provider tables on first use.
        /// </summary>
        public static IVistaDBDatabase GetDatabaseInstance(VistaDBConnectionStringBuilder connection)
        {
            string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
            string fileName = connection.DataSource.Replace("|DataDirectory|", dataDirectory + Path.DirectorySeparatorChar);
            IVistaDBDatabase db = VistaDBDatabase.Open(fileName);

            if(!db.GetTableNames().Contains(AspNetMembership.TableName)) {
                // In the order of their foreign keys.
                AspNetApplications.CreateTable(db).Dispose();
                AspNetUsers.CreateTable(db).Dispose();
                AspNetRoles.CreateTable(db).Dispose();
                AspNetUsersInRoles.CreateTable(db).Dispose();
                AspNetProfile.CreateTable(db).Dispose();
                AspNetMembership.CreateTable(db).Dispose();
            }

            return db;
        }

        /// <summary>
        /// Builds a regular expression from a SQL LIKE pattern: % matches any run of characters, _
        /// any one character, everything else itself, over the whole name.
        /// </summary>
        public static Regex BuildRegExFromMatch(string match)
        {
            StringBuilder pattern = new StringBuilder("^");

            foreach(char c in match) {
                if(c == '%')
                    pattern.Append(".*");
                else if(c == '_')
                    pattern.Append('.');
                else
                    pattern.Append(Regex.Escape(c.ToString()));
            }

            return new Regex(pattern.Append('$').ToString(), RegexOptions.Singleline);
        }
    }
}
