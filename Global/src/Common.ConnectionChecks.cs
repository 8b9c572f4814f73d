using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VistaDB.Provider;

namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Opens and closes the connection (the embedded database when IsVistaConnection, else
        /// SQL Server); true when it opened.
        /// </summary>
        public static bool TestConnection(string connectionString)
        {
            try
            {
                if (IsVistaConnection(connectionString))
                {
                    using (VistaDBConnection conn = new VistaDBConnection(connectionString))
                    {
                        conn.Open();
                        conn.Close();
                    }
                }
                else
                {
                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        conn.Open();
                        conn.Close();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Debug("TestConnection failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Whether the SQL Server of the connection answers within timeoutMs milliseconds.
        /// </summary>
        public static bool QuickSQLConnectionTest(SqlConnection connection, int timeoutMs)
        {
            try
            {
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(connection.ConnectionString);
                sb.ConnectTimeout = Math.Max(1, timeoutMs / 1000);
                Task<bool> test = Task.Run(() =>
                {
                    using (SqlConnection conn = new SqlConnection(sb.ConnectionString))
                    {
                        conn.Open();
                        return true;
                    }
                });
                return test.Wait(timeoutMs) && test.Result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reopens the shared SQL connection and checks that it answers a query.
        /// </summary>
        public static bool TestSQLConnection(ref SqlConnection connection)
        {
            try
            {
                connection.Close();
                connection.Open();
                using (SqlCommand cmd = new SqlCommand("SELECT 1", connection))
                    cmd.ExecuteScalar();
                return true;
            }
            catch (Exception ex)
            {
                logger.Debug("TestSQLConnection failed: " + ex.Message);
                return false;
            }
        }

        // Runs a scalar query with its values as parameters on a connection of its own.
        private static object ScalarFromDB(string connection, string sql, params object[] nameValues)
        {
            if (IsVistaConnection(connection))
            {
                using (VistaDBConnection conn = new VistaDBConnection(connection))
                using (VistaDBCommand cmd = new VistaDBCommand(sql, conn))
                {
                    conn.Open();
                    for (int i = 0; i < nameValues.Length; i += 2) cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
                    return cmd.ExecuteScalar();
                }
            }
            using (SqlConnection conn = new SqlConnection(connection))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                cmd.CommandTimeout = GetTimeout();
                for (int i = 0; i < nameValues.Length; i += 2) cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Number of distinct users in the user log over the past 24 hours; an error goes to the
        /// caller (CheckLicense refuses the licence).
        /// </summary>
        public static int GetUserCount(string connection)
        {
            return Convert.ToInt32(ScalarFromDB(connection, "SELECT COUNT(DISTINCT UserName) FROM UserLog WHERE ActionDate >= @Since", "@Since", DateTime.Now.AddDays(-1)));
        }

        /// <summary>
        /// Number of captions that a user (or a web licence key) has applied; an error goes to the
        /// caller.
        /// </summary>
        public static int GetCaptionCount(string connection, string sUser)
        {
            return Convert.ToInt32(ScalarFromDB(connection, "SELECT COUNT(*) FROM UserLog WHERE TagAction = 'Add Caption' AND UserName = @User", "@User", sUser));
        }

        /// <summary>
        /// A web user's licence expiry, one year after the user's first caption (or from now
        /// when there is none), as en-GB "dd/MM/yyyy HH:mm:ss"; an error goes to the caller.
        /// </summary>
        public static string GetCaptionDate(string connection, string sWebUser)
        {
            object first = ScalarFromDB(connection, "SELECT MIN(ActionDate) FROM UserLog WHERE TagAction = 'Add Caption' AND UserName = @User", "@User", sWebUser);
            DateTime start = IsObjNullOrEmpty(first) ? DateTime.Now : Convert.ToDateTime(first);
            return start.AddYears(1).ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.CreateSpecificCulture("en-GB"));
        }

        /// <summary>
        /// Kills every process of that name (this one last).
        /// </summary>
        public static void KillProc(string sProcessName)
        {
            int self = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(sProcessName)).OrderBy(p => p.Id == self))
            {
                try { p.Kill(); }
                catch (Exception ex) { logger.Debug("KillProc " + sProcessName + ": " + ex.Message); }
                p.Dispose();
            }
        }

        public static bool ProcessRunning(string sExeName)
        {
            return ProcessesRunning(sExeName) > 0;
        }

        public static int ProcessesRunning(string sProcessName)
        {
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(sProcessName));
            foreach (Process p in processes) p.Dispose();
            return processes.Length;
        }

        /// <summary>
        /// Text of a PDF through pdftotext; "" when it gives none.
        /// </summary>
        public static string ReadPdfFile(string sFile)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo("pdftotext", "-enc UTF-8 \"" + sFile + "\" -")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                };
                using (Process p = Process.Start(psi))
                {
                    string text = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    return p.ExitCode == 0 ? text : "";
                }
            }
            catch (Exception ex)
            {
                LogError("ReadPdfFile Error", ex, sFile, "Error", false);
                return "";
            }
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Whether the path lies in baseDir or below it. False for anything that is not a rooted
        /// path (mail entry ids, URLs, "Mail Message").
        /// </summary>
        public static bool IsSubPathOf(this string path, string baseDir)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(baseDir)) return false;
                char sep = Path.DirectorySeparatorChar;
                string p = path.Replace('\\', sep).Replace('/', sep);
                string b = baseDir.Replace('\\', sep).Replace('/', sep);
                if (!Path.IsPathRooted(p) || !Path.IsPathRooted(b)) return false;
                p = Path.GetFullPath(p).TrimEnd(sep) + sep;
                b = Path.GetFullPath(b).TrimEnd(sep) + sep;
                return p.StartsWith(b, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
