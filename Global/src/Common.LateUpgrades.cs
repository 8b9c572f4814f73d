/*
 * Upgrades an application database schema one version step at a time. Each static method takes
 * `sFile`, which is either a VistaDB file path or a SQL Server connection string, plus the version
 * text to record. Each method builds its DDL or DML, picks the engine (through
 * `IsVistaConnection`, or the `bLocalVista` field in `ChangeDB13to14`), opens a fresh connection
 * and runs the schema statements. Only after those succeed does it write `NewVer` into the
 * `Configuration` row named `DBVersion`, so a failure leaves the stored version unchanged. The
 * exception goes to `LogError` under the method's name and is not rethrown, and no transaction
 * wraps the steps, so statements that ran before a failure stay applied.
 */
using System;
using System.Windows.Forms;
using System.IO;
using VistaDB.Provider;
using System.Data.SqlClient;

namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Creates the `AddressComponents` table with ten seeded rows, then records `NewVer`. If
        /// the table already exists, the CREATE throws, the version update is skipped and the error
        /// is only logged.
        /// </summary>
        static void ChangeDB25to26(string sFile,string NewVer)
        {
            try
            {
                // One script creates the table and inserts its rows, and it is sent as a single
                // command. The ten rows use IDs 1 to 10, with `Order` equal to the ID. `Include`
                // is 1 only for levels 2, 3 and 4 and 0 for the rest, and `UseShort` is 0
                // everywhere. Because `AddressID` is the clustered primary key, a duplicate ID in
                // this list would make the whole batch fail.
                string sSQL = "CREATE TABLE [AddressComponents]( " +
                    "[AddressID] [int] NOT NULL, " +
                    "[Description] [nchar](255) NULL, " +
                    "[Include] [bit] NOT NULL, " +
                    "[UseShort] [bit] NOT NULL  DEFAULT ((0)), " +
                    "[Order] [int] NULL, " +
                    "CONSTRAINT [PK_AddressComponents] PRIMARY KEY CLUSTERED ([AddressID] ASC) ) " +
                    "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (1, N'Level 1 (Sometimes Postcode)', 0, 0, 1) " +
                    "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (2, N'Level 2 (Sometimes Country)', 1, 0, 2) " +
                    "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (3, N'Level 3 (Sometimes State)', 1, 0, 3) " +
                    "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (4, N'Level 4', 1, 0, 4) " +
                    "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (5, N'Level 5', 0, 0, 5) " +
                    "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (6, N'Level 6', 0, 0, 6) " +
                    "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (7, N'Level 7', 0, 0, 7) " +
                    "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (8, N'Level 8', 0, 0, 8) " +
                    "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (9, N'Level 9', 0, 0, 9) " +
                    "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (10, N'Level 10', 0, 0, 10) ";

                // A VistaDB target is given as a file path and wrapped into a `Data Source`
                // connection string. Otherwise `sFile` is used directly as a SQL Server connection
                // string.
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd=new VistaDBCommand())
                    {
                        // The connection is held by a using block, so it is closed even if a
                        // statement throws.
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        // The version update runs only after the schema statement returned without
                        // throwing. That ordering is what keeps `DBVersion` from advancing past a
                        // step that did not apply.
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        // A null `NewVer` is stored as an empty string rather than passed to the
                        // parameter as null.
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    // Same sequence as the VistaDB branch, but `sFile` is already a full SQL
                    // Server connection string here.
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller continues as if the step ran. The
                // database is then left at its previous version number.
                LogError("ChangeDB25to26", ex);
            }
        }

        /// <summary>
        /// Builds the `TagNames` table from non-system rows of `ConceptNames`, gives it a primary
        /// key, then records `NewVer`.
        /// </summary>
        static void ChangeDB26to27(string sFile,string NewVer)
        {
            try
            {
                // SELECT INTO creates `TagNames` with the source columns and copies the filtered
                // rows. It fails if `TagNames` already exists. On SQL Server, rows whose `User` is
                // NULL do not satisfy `<> 'System'` and are not copied either.
                string sSQL = "Select * Into [TagNames] from ConceptNames Where [User] <> 'System'";
                // SELECT INTO does not carry over the source table's keys, so the primary key is
                // added as a separate statement after the copy. It throws if the copied `ID`
                // values contain duplicates or NULLs.
                string sSQL2="Alter table TagNames ADD CONSTRAINT [PK_TAGNAMES] PRIMARY KEY CLUSTERED ([ID] ASC)";

                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd = new VistaDBCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = sSQL2;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = sSQL2;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB26to27", ex);
            }
        }

        /// <summary>
        /// Reshapes `SourceIndexes` so that `[Index]` becomes the primary key and `ID` becomes an
        /// identity column. It also adds a descending unique index on `Files`, all in one batch,
        /// then records `NewVer`.
        /// </summary>
        static void ChangeDB27to28(string sFile,string NewVer)
        {
            try
            {
                // The new bit column is NOT NULL, and the `DEFAULT 1` is what lets existing rows
                // receive a value when it is added.
                string sSQL = "Alter table [SourceIndexes] ADD [UseSearchIndex] Bit NOT NULL DEFAULT 1;\r\n";
                sSQL += "ALTER TABLE [SourceIndexes] ALTER COLUMN [Use] BIT NOT NULL;\r\n";
                // `[Index]` is made NOT NULL before the new primary key is added, because a
                // primary key column cannot allow NULLs.
                sSQL += "ALTER TABLE [SourceIndexes] ALTER COLUMN [Index] NVARCHAR(255) NOT NULL;\r\n";
                // The old key is removed with the syntax each engine accepts: DROP INDEX on
                // VistaDB, DROP CONSTRAINT on SQL Server. It must go before the replacement
                // primary key is added.
                if (IsVistaConnection(sFile))
                    sSQL += "DROP INDEX PK_SourceIndexes_1 ON [SourceIndexes];\r\n";
                else
                    sSQL += "Alter Table SourceIndexes DROP CONSTRAINT PK_SourceIndexes_1;\r\n";
                // Adding this key fails if any two rows share the same `[Index]` value, and the
                // rest of the batch then does not complete.
                sSQL += "ALTER TABLE [SourceIndexes] ADD CONSTRAINT PK_SourceIndexes PRIMARY KEY ([Index]);\r\n";

                if (IsVistaConnection(sFile))
                {
                    string sConn = "Data Source='" + sFile + "'";
                    // On VistaDB, `ID` is converted in place and seeded one past the current
                    // maximum. For example, a highest existing `ID` of 40 produces `IDENTITY (41,
                    // 1)`. `MaxIDFromTable` runs while the script is being built, so it reads the
                    // table before any statement in the batch executes.
                    sSQL += "ALTER TABLE SourceIndexes ALTER COLUMN ID INT NOT NULL IDENTITY (" + (MaxIDFromTable(sConn, "SourceIndexes", "ID") + 1).ToString() + ", 1);\r\n";
                }
                else
                {
                    // On SQL Server, `ID` is dropped and re-added as an identity column with a
                    // fixed seed. Existing rows receive new server-generated values rather than
                    // keeping their old IDs.
                    sSQL += "ALTER Table [SourceIndexes] DROP COLUMN [ID];\r\n" +
                        "ALTER TABLE [SourceIndexes] ADD [ID] INT NOT NULL IDENTITY (67, 1);\r\n";
                }
                // The unique index on `Files.ID` fails to build if `Files` contains duplicate IDs.
                sSQL += "CREATE UNIQUE INDEX IX_Files_Desc  On Files([ID] Desc);\r\n";

                //Run SQL
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd = new VistaDBCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB27to28", ex);
            }
        }

        /// <summary>
        /// Widens or re-declares `UserLog.UserName` as a non-null 255-character column, then
        /// records `NewVer`. The ALTER fails if any existing row holds a NULL `UserName`.
        /// </summary>
        static void ChangeDB28to29(string sFile,string NewVer)
        {
            try
            {
                string sSQL = "ALTER TABLE [UserLog] ALTER COLUMN [UserName] NVARCHAR(255) NOT NULL;";
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd = new VistaDBCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB28to29", ex);
            }
        }

        /// <summary>
        /// Creates the `vwFiles2` view joining `Files` to their folder name, then records `NewVer`.
        /// </summary>
        static void ChangeDB29to30(string sFile, string NewVer)
        {
            try
            {
                // SQL Server rejects ORDER BY inside a view definition unless TOP is present, so
                // the view carries a TOP clause. Rows beyond the first 100000 in that order are
                // not returned through the view. The INNER JOIN leaves out any file whose
                // `FolderID` has no matching `Folders` row.
                string sSQL = "Create View vwFiles2 " +
                    " As SELECT  TOP 100000 dbo.Files.ID, dbo.Folders.FolderName, dbo.Files.Name, " +
                    "dbo.Files.Ext, dbo.Files.Modified, dbo.Files.OLEWordCount, dbo.Files.Keywords, dbo.Files.Autosummary, dbo.Files.VectorWordCount, dbo.Files.GatherTime, " +
                    "dbo.Files.FullPath, dbo.Files.DateProcessed, dbo.Files.TextContent, dbo.Files.KeywordsText, dbo.Files.OutlookEntryID, dbo.Files.Tags, dbo.Files.RunID, " +
                    "dbo.Files.Author,dbo.Files.LastEditedBy " +
                    "FROM  dbo.Files INNER JOIN  " +
                    " dbo.Folders ON dbo.Files.FolderID = dbo.Folders.FolderID " +
                    "ORDER BY dbo.Files.ID DESC, dbo.Files.Modified DESC;";

                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd = new VistaDBCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB29to30", ex);
            }
        }

        /// <summary>
        /// Adds a nullable float `FileSize` column to `UserLog` and records `NewVer`. Existing rows
        /// get NULL in the new column.
        /// </summary>
        static void ChangeDB30to31(string sFile, string NewVer)
        {
            try
            {
                string sSQL = "ALTER TABLE [UserLog] ADD [FileSize] Float NULL";
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd = new VistaDBCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB30to31", ex);
            }
        }

        /// <summary>
        /// Inserts a single license type row with ID 0, then records `NewVer`.
        /// </summary>
        static void ChangeDB31to32(string sFile, string NewVer)
        {
            try
            {
                // ID is given explicitly rather than generated, so a second run inserts the same
                // ID again.
                string sSQL = "Insert into LicenseTypes ([ID],License) Values (0,'Command Line')";
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd = new VistaDBCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB31to32", ex);
            }
        }

        /// <summary>
        /// Gives `TagNames.FileCount` a default of 0 using each engine's own syntax, then records
        /// `NewVer`.
        /// </summary>
        static void ChangeDB32to33(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd = new VistaDBCommand())
                    {
                        // VistaDB accepts the default as part of ALTER COLUMN, while the SQL
                        // Server branch below adds a named default constraint instead.
                        string sSQL = "ALTER TABLE TagNames Alter Column FileCount INT DEFAULT 0;";
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    //Just set, SQL Server will sort itself out.
                    string sSQL = "ALTER TABLE TagNames ADD CONSTRAINT DF_FileCount DEFAULT 0 FOR FileCount;";
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB32to33", ex);
            }
        }

        /// <summary>
        /// Seeds eight starter tags in four groups and two license types, all in one batch, then
        /// records `NewVer`.
        /// </summary>
        static void ChangeDB33to34(string sFile, string NewVer)
        {
            try
            {
                // The Windows user name is embedded directly in the SQL text, so single quotes are
                // doubled to keep the literal intact. For example, `ab'c` becomes `ab''c`.
                string sUser = Environment.UserName.Replace("'","''");
                // The creation time is the local clock formatted as a sortable year-month-day
                // hour:minute:second string. Every inserted tag in this batch shares the same
                // value.
                string sCreated = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // Each tag insert leaves any other `TagNames` columns to their defaults, which
                // includes the `FileCount` default set in the previous step.
                string sSQL = "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded) "+
                    " Values ('Company Confidential','Confidentiality','" + sUser + "','" + sCreated + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded) " +
                   " Values ('Public','Confidentiality','" + sUser + "','" + sCreated + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded) " + 
                    " Values ('Project1','Projects','" + sUser + "','" + sCreated + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded) " +
                   " Values ('Project2','Projects','" + sUser + "','" + sCreated + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded) " +
                   " Values ('Templates','Communications','" + sUser + "','" + sCreated + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded) " +
                   " Values ('Logos','Communications','" + sUser + "','" + sCreated + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded) " +
                   " Values ('HR','Organisation','" + sUser + "','" + sCreated + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded) " +
                   " Values ('Finance','Organisation','" + sUser + "','" + sCreated + "');\r\n";
                // License type IDs 7 and 8 are written explicitly, so the insert depends on those
                // IDs not already being present.
                sSQL += "Insert into LicenseTypes (ID, License) Values (7,'Workgroup Master');\r\n";
                sSQL += "Insert into LicenseTypes (ID, License) Values (8,'Cloud');";
                
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd = new VistaDBCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB33to34", ex);
            }
        }

        /// <summary>
        /// Adds storage for URLs and their tags, a description column on `MAIL`, and a `PathDesc`
        /// table keyed by path hash, then records `NewVer`.
        /// </summary>
        static void ChangeDB36to37(string sFile, string NewVer)
        {
            try
            {
                // `URLID` and `URLTagsID` are identity columns starting at 1, and `URLTags.URLID`
                // holds the owning URL's ID. No primary key or foreign key is declared in this
                // script.
                string sSQL = "CREATE TABLE [URL] (" +
                "[URLID] Int IDENTITY(1,1) NOT NULL," +
                "\t[URL] NVarChar(MAX) NOT NULL," +
                "[DateLoaded] DateTime NOT NULL, " +
                "[Text] NVarChar(MAX) NULL, " +
                "[Desc] NVarChar(MAX) null);\r\n";
                sSQL += "CREATE TABLE [URLTags] (" +
                "[URLTagsID] Int IDENTITY(1,1) NOT NULL," +
                "\t[URLID] Int NOT NULL," +
                "\t[Tag] NVarChar(512) NOT NULL);\r\n";
                // This ALTER fails if the mail table from the earlier step is not present, and the
                // statements after it in the batch do not run.
                sSQL += "ALTER TABLE [MAIL] ADD [Desc] NvarChar(MAX) null;\r\n";
                // Both `PathDesc` columns are NOT NULL, so every description must come with a
                // hash.
                sSQL += "CREATE TABLE [PathDesc] ([PathHash] NvarChar(500) NOT NULL, [Desc] NVarChar(MAX) NOT NULL);";
              
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd = new VistaDBCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB36to37", ex);
            }
        }

        /// <summary>
        /// Creates the `Mail` and `MailTags` tables with their indexes, then records `NewVer`.
        /// </summary>
        static void ChangeDB35to36(string sFile, string NewVer)
        {
            try
            {
                string sSQL = "Create Table [Mail] ([MailID] Int Not Null Identity(1,1), [MailFolder] nvarchar(500), " +
                    "[MailSubject] nVarChar(500) null, ";
                // `BodyText` is declared 8000 characters on VistaDB but 4000 on SQL Server, where
                // 4000 is the largest fixed length allowed for nvarchar.
                if (IsVistaConnection(sFile))
                    sSQL += "[OutlookEntryID] nVarChar(500) Not Null, [Date] DateTime, [BodyText] nVarChar(8000) NULL);\r\n";
                else
                    sSQL += "[OutlookEntryID] nVarChar(500) Not Null, [Date] DateTime, [BodyText] nVarChar(4000) NULL);\r\n";
                // The unique index on the identity column `MailID` makes lookups by ID unique. It
                // stands in for a declared primary key, which this script does not create.
                sSQL += "CREATE UNIQUE INDEX [IK_MailID] ON [Mail]([MailID]);\r\n";
                sSQL += "Create Table [MailTags] ( " +
                    "[MailTagID] Int Not Null Identity(1,1), " +
                    "[MailID] Int Not Null, " +
                    "[Tag] nvarchar(500) NULL);\r\n";
                sSQL += "CREATE UNIQUE INDEX [IK_MailTagID] ON [MailTags]([MailTagID]);\r\n";
                // The non-unique index on `MailTags.MailID` serves lookups of all tags for one
                // mail item, since one mail can have many tag rows.
                sSQL += "CREATE INDEX [IK_MailTagMailID] ON [MailTags]([MailID]);\r\n";
              
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd = new VistaDBCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB35to36", ex);
            }
        }

        /// <summary>
        /// Creates the auto-rule tables `AutoRuleName` and `AutoRuleSearch` with their indexes,
        /// then records `NewVer`.
        /// </summary>
        static void ChangeDB34to35(string sFile, string NewVer)
        {
            try
            {
                // `AutoRuleID` is not an identity column, so inserts must supply it. The unique
                // index below rejects a repeated ID.
                string sSQL = "Create Table [AutoRuleName] ([AutoRuleID] Int Not Null, [AutoRuleName] nvarchar(500), " +
                    "[AutoRuleTag] nVarChar(500) null, ";
                // Both `AutoRuleOperation` and `AutoRuleUse` default to 0, so inserts that omit
                // them still satisfy NOT NULL.
                sSQL += "[AutoRuleOperation] int Not Null Default 0,[AutoRuleUse] bit Not Null Default 0);\r\n";
                sSQL += "CREATE UNIQUE INDEX [IK_AutoRuleNameID] ON [AutoRuleName]([AutoRuleID]);\r\n";
                // Each `AutoRuleSearch` row has its own identity `ID` and points to a rule through
                // `AutoRuleID`, allowing several search entries per rule.
                sSQL += "Create Table [AutoRuleSearch] ( " +
                    "[ID] Int Not Null Identity(1,1), " +
                    "[AutoRuleID] Int Not Null, " +
                    "[AutoRuleSearch] nvarchar(500) NULL,[AutoRuleRegex] bit Not Null Default 0);\r\n";
                sSQL += "CREATE UNIQUE INDEX [IK_AutoSearchID] ON [AutoRuleSearch]([ID]);\r\n";
                // The non-unique index on `AutoRuleID` supports fetching all search entries
                // belonging to one rule.
                sSQL += "CREATE INDEX [IK_AutoSearchRuleID] ON [AutoRuleSearch]([AutoRuleID]);\r\n";
              
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd = new VistaDBCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = sSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB34to35", ex);
            }
        }

        /// <summary>
        /// Creates the `MD5Path` table, which maps an MD5 text to a path, then records `NewVer`.
        /// Unlike the other steps, it runs each statement as a separate command.
        /// </summary>
        static void ChangeDB13to14(string sFile,string NewVer)
        {
            try
            {
                // The engine is chosen from the `bLocalVista` field, not from
                // `IsVistaConnection(sFile)` as in the other steps, so `sFile` must match that
                // setting.
                if (bLocalVista)
                {
                    using (VistaDBConnection oConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand oCmd = new VistaDBCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        oCmd.CommandText = "Create Table [MD5Path] ([MD5] nvarchar(50) Not Null,[Path] nvarchar(500) Not Null)";
                        oCmd.ExecuteNonQuery();
                        // The key is added after table creation as its own statement. If this
                        // fails, the table already exists and remains, and a rerun then fails at
                        // CREATE TABLE.
                        oCmd.CommandText = "ALTER TABLE [MD5Path] ADD CONSTRAINT [PK_MD5] PRIMARY KEY ([MD5]);";
                        oCmd.ExecuteNonQuery();
                        // The primary key on `MD5` and this unique index on `Path` together make
                        // both the hash and the path unique. A second row repeating either one is
                        // rejected.
                        oCmd.CommandText = "CREATE UNIQUE INDEX [UK_MD5Path_Path] ON [MD5Path]([Path]);";
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
                else
                {
                    using (SqlConnection oConn = new SqlConnection(sFile))
                    using(SqlCommand oCmd=new SqlCommand())
                    {
                        oConn.Open();
                        oCmd.Connection = oConn;
                        // On SQL Server, the table and key statements name the `dbo` schema
                        // explicitly, while the index statement uses the unqualified table name.
                        oCmd.CommandText = "Create Table dbo.[MD5Path] ([MD5] nvarchar(50) Not Null,[Path] nvarchar(500) Not Null)";
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "ALTER TABLE dbo.[MD5Path] ADD CONSTRAINT [PK_MD5] PRIMARY KEY ([MD5]);";
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "CREATE UNIQUE INDEX [UK_MD5Path_Path] ON [MD5Path]([Path]);";
                        oCmd.ExecuteNonQuery();
                        oCmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        oCmd.Parameters.AddWithValue("@NewVer", NewVer ?? "");
                        oCmd.ExecuteNonQuery();
                        oConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB13to14", ex);
            }
        }
        
    }
}
