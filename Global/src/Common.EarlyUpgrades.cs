/*
 * Brings a database forward one schema version per method, from 12 through 25. Each step adds
 * columns, tables, indexes or view definitions and then writes the new version into the
 * Configuration row named DBVersion. Every method checks IsVistaConnection on sFile. It then runs
 * the same change either against an embedded VistaDB file, using sFile as its Data Source, or
 * against SQL Server, using sFile as the whole connection string. The steps build on one another:
 * 19to20 alters tables that 18to19 creates, and 22to23 backfills a column it has just added, so
 * they must be applied in ascending order. Failures are logged and swallowed, not thrown.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using VistaDB.Provider;
using System.Management;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Adds AUTHOR and LASTEDITEDBY to FILES and redefines vwFiles to return them. NewVer is
        /// the string stored as DBVersion once every earlier statement has succeeded. No
        /// transaction wraps the steps, so an exception skips the rest: columns already added stay
        /// in place while the version keeps its old value.
        /// </summary>
        private static void ChangeDB12to13(string sFile, string NewVer)
        {
            // Everything, including opening the connection, sits inside this try, so a bad path or
            // an unreachable server is logged the same way as a failing SQL statement.
            try
            {
                // True selects the VistaDB branch, where sFile is a file path placed inside a Data
                // Source setting. False treats sFile as a ready-made SQL Server connection string.
                // Both branches issue the same statements apart from view syntax.
                if (IsVistaConnection(sFile))
                {
                    // The connection and the command share one using scope and are released when
                    // it exits, including when an exception leaves it.
                    using (VistaDBConnection vistaDBConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand tCommand = new VistaDBCommand())
                    {
                        // If the file cannot be opened, the catch below logs the error and returns
                        // with nothing changed.
                        vistaDBConn.Open();
                        // One command object is reused for every statement. Only its CommandText
                        // changes between executions, and it carries no parameters until the final
                        // version update.
                        tCommand.Connection = vistaDBConn;

                        // Both columns must exist before the view below is altered, because the
                        // new view selects Files.Author and Files.LastEditedBy by name.
                        tCommand.CommandText = "ALTER TABLE FILES ADD [AUTHOR] NVARCHAR(500) NULL";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "ALTER TABLE FILES ADD [LASTEDITEDBY] NVARCHAR(500) NULL";
                        tCommand.ExecuteNonQuery();

                        // VistaDB accepts ORDER BY directly in the view body, so no TOP clause
                        // appears here, unlike the SQL Server version. Rows come out with the
                        // newest GatherTime first, ties broken by the newest Modified. The inner
                        // join drops any file whose FolderID has no matching folder.
                        tCommand.CommandText = "Alter View vwFiles as SELECT  dbo.Files.ID, dbo.Folders.FolderName, dbo.Files.Name, dbo.Files.Ext, dbo.Files.Modified, dbo.Files.OLEWordCount, dbo.Files.Keywords, dbo.Files.Autosummary, dbo.Files.VectorWordCount, dbo.Files.GatherTime, dbo.Files.FullPath, dbo.Files.DateProcessed, dbo.Files.TextContent, dbo.Files.KeywordsText, dbo.Files.OutlookEntryID, dbo.Files.Tags, dbo.Files.RunID, dbo.Files.Author,dbo.Files.LastEditedBy FROM  dbo.Files INNER JOIN   dbo.Folders ON dbo.Files.FolderID = dbo.Folders.FolderID ORDER BY dbo.Files.GatherTime DESC, dbo.Files.Modified DESC";
                        tCommand.ExecuteNonQuery();

                        // The version write is the last statement, so it happens only after every
                        // schema change has succeeded. The WHERE matches the Name DBVersion; if no
                        // such row exists, zero rows change, no error is raised, and the new
                        // version is simply not recorded.
                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        // NewVer is bound as a parameter rather than concatenated into the SQL, so
                        // its text is stored exactly as given.
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();

                        vistaDBConn.Dispose();
                    }
                }
                else
                {
                    // In this branch sFile is not a path but the full SQL Server connection
                    // string, passed straight to SqlConnection.
                    using (SqlConnection sqlConn = new SqlConnection(sFile))
                    using (SqlCommand tCommand = new SqlCommand())
                    {
                        sqlConn.Open();
                        tCommand.Connection = sqlConn;

                        // The same two ALTER statements as the VistaDB branch; if either column
                        // already exists, the statement throws and the view and version are left
                        // as they were.
                        tCommand.CommandText = "ALTER TABLE FILES ADD [AUTHOR] NVARCHAR(500) NULL";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "ALTER TABLE FILES ADD [LASTEDITEDBY] NVARCHAR(500) NULL";
                        tCommand.ExecuteNonQuery();

                        // SQL Server rejects ORDER BY inside a view unless TOP, OFFSET or FOR XML
                        // is present, so TOP (100) PERCENT makes the statement valid. A query
                        // selecting from the view still needs its own ORDER BY to get rows in a
                        // guaranteed order.
                        tCommand.CommandText = "Alter View vwFiles as SELECT  TOP (100) PERCENT dbo.Files.ID, dbo.Folders.FolderName, dbo.Files.Name, dbo.Files.Ext, dbo.Files.Modified, dbo.Files.OLEWordCount, dbo.Files.Keywords, dbo.Files.Autosummary, dbo.Files.VectorWordCount, dbo.Files.GatherTime, dbo.Files.FullPath, dbo.Files.DateProcessed, dbo.Files.TextContent, dbo.Files.KeywordsText, dbo.Files.OutlookEntryID, dbo.Files.Tags, dbo.Files.RunID, dbo.Files.Author,dbo.Files.LastEditedBy FROM  dbo.Files INNER JOIN   dbo.Folders ON dbo.Files.FolderID = dbo.Folders.FolderID ORDER BY dbo.Files.GatherTime DESC, dbo.Files.Modified DESC";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();

                        sqlConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the later steps, this log message includes sFile, so the entry identifies
                // which database failed. The exception is not rethrown, so the caller cannot tell
                // from this method that the upgrade stopped partway.
                LogError("ChangeDB12to13 - DB = " + sFile, ex);
            }

        }

        /// <summary>
        /// Adds EDRMSCopied and EDRMSCopyRate as nullable integers to both SOURCEIndexes and
        /// RunLog. Existing rows get NULL in all four new columns because none has a default.
        /// </summary>
        private static void ChangeDB14to15(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection vistaDBConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand tCommand = new VistaDBCommand())
                    {
                        vistaDBConn.Open();
                        tCommand.Connection = vistaDBConn;

                        // If SOURCEIndexes already has EDRMSCopied, this first ALTER throws, and
                        // none of the later statements, including the version write, run.
                        tCommand.CommandText = "ALTER TABLE SOURCEIndexes ADD [EDRMSCopied] INT NULL";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "ALTER TABLE SOURCEIndexes ADD [EDRMSCopyRate] INT NULL";
                        tCommand.ExecuteNonQuery();

                        //Tables
                        tCommand.CommandText = "ALTER TABLE RunLog ADD [EDRMSCopied] INT NULL";
                        // The RunLog pair mirrors the SOURCEIndexes pair, with identical names and
                        // types, so code reading either table can treat the two columns alike.
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "ALTER TABLE RunLog ADD [EDRMSCopyRate] INT NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        vistaDBConn.Dispose();
                    }
                }
                else
                {
                    // The SQL Server branch issues exactly the same four ALTER statements; no view
                    // definition changes in this step.
                    using (SqlConnection sqlConn = new SqlConnection(sFile))
                    using (SqlCommand tCommand = new SqlCommand())
                    {
                        sqlConn.Open();
                        tCommand.Connection = sqlConn;

                        tCommand.CommandText = "ALTER TABLE SOURCEIndexes ADD [EDRMSCopied] INT NULL";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "ALTER TABLE SOURCEIndexes ADD [EDRMSCopyRate] INT NULL";
                        tCommand.ExecuteNonQuery();

                        //Tables
                        tCommand.CommandText = "ALTER TABLE RunLog ADD [EDRMSCopied] INT NULL";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "ALTER TABLE RunLog ADD [EDRMSCopyRate] INT NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        sqlConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry names only the step, not the database, so an error logged here
                // does not identify which file or server failed.
                LogError("ChangeDB14to15", ex);
            }
        }

        /// <summary>
        /// Adds one nullable FLOAT column, TextExtractDuration, to Files; existing rows get NULL.
        /// </summary>
        private static void ChangeDB15to16(string sFile, string NewVer)
        {

            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection vistaDBConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand tCommand = new VistaDBCommand())
                    {
                        vistaDBConn.Open();
                        tCommand.Connection = vistaDBConn;

                        // vwFiles is not redefined here, and it lists its columns explicitly, so
                        // the view from step 12to13 does not expose TextExtractDuration.
                        tCommand.CommandText = "ALTER TABLE Files ADD [TextExtractDuration] FLOAT NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        vistaDBConn.Dispose();

                    }
                }
                else
                {
                    using (SqlConnection sqlConn = new SqlConnection(sFile))
                    using (SqlCommand tCommand = new SqlCommand())
                    {
                        sqlConn.Open();
                        tCommand.Connection = sqlConn;

                        tCommand.CommandText = "ALTER TABLE Files ADD [TextExtractDuration] FLOAT NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        sqlConn.Dispose();

                    }
                }

            }
            catch (Exception ex)
            {
                LogError("ChangeDB15to16", ex);
            }

        }
        /// <summary>
        /// Changes no table. It only redefines vwErrors, which pairs each error row with the name,
        /// extension and folder of the file it refers to.
        /// </summary>
        private static void ChangeDB16to17(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection vistaDBConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand tCommand = new VistaDBCommand())
                    {
                        vistaDBConn.Open();
                        tCommand.Connection = vistaDBConn;

                        // Both joins are LEFT joins, so an error still appears, with NULL file and
                        // folder columns, when its FileID is NULL, matches no file, or its file
                        // has no matching folder. The StackTrace column is the fixed text
                        // 'Details..' rather than stored data. Rows come out newest ID first.
                        tCommand.CommandText = "Alter View vwErrors as SELECT  dbo.Errors.ID, dbo.Errors.ErrorDate, dbo.Errors.UserName, dbo.Files.Name, dbo.Folders.FolderName, dbo.Errors.ErrorText, dbo.Errors.ErrorEvent, dbo.Errors.ErrorType, dbo.Errors.ExceptionMessage, 'Details..' AS StackTrace, dbo.Files.OutlookEntryID, dbo.Files.Ext, dbo.Errors.RunID FROM  dbo.Errors Left JOIN dbo.Files  ON dbo.Files.ID = dbo.Errors.FileID Left Join Folders On Files.FolderID = Folders.FolderID ORDER BY dbo.Errors.ID DESC";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        vistaDBConn.Dispose();

                    }
                }
                else
                {
                    using (SqlConnection sqlConn = new SqlConnection(sFile))
                    using (SqlCommand tCommand = new SqlCommand())
                    {
                        sqlConn.Open();
                        tCommand.Connection = sqlConn;

                        // TOP 100000 both satisfies SQL Server's rule for ORDER BY in views and
                        // caps the result. For example, with 150000 error rows the view returns
                        // the 100000 with the highest ID. The VistaDB view above has no such cap.
                        tCommand.CommandText = "Alter View vwErrors as SELECT  TOP 100000 dbo.Errors.ID, dbo.Errors.ErrorDate, dbo.Errors.UserName, dbo.Files.Name, dbo.Folders.FolderName, dbo.Errors.ErrorText, dbo.Errors.ErrorEvent, dbo.Errors.ErrorType, dbo.Errors.ExceptionMessage, 'Details..' AS StackTrace, dbo.Files.OutlookEntryID, dbo.Files.Ext, dbo.Errors.RunID FROM  dbo.Errors Left JOIN dbo.Files  ON dbo.Files.ID = dbo.Errors.FileID Left Join Folders On Files.FolderID = Folders.FolderID ORDER BY dbo.Errors.ID DESC";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        sqlConn.Dispose();

                    }
                }

            }
            catch (Exception ex)
            {
                LogError("ChangeDB16to17", ex);
            }

        }

        /// <summary>
        /// Adds a primary key named PK_ID on UserLog.ID, then a nullable Keywords text column.
        /// </summary>
        private static void ChangeDB17to18(string sFile, string NewVer)
        {

            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection vistaDBConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand tCommand = new VistaDBCommand())
                    {
                        vistaDBConn.Open();
                        tCommand.Connection = vistaDBConn;


                        // Creating the key fails if any ID value is NULL or appears twice. In that
                        // case Keywords is never added and the version stays unchanged. Because
                        // the key comes first, a failure here leaves UserLog exactly as it was.
                        tCommand.CommandText = "ALTER TABLE [UserLog] ADD CONSTRAINT [PK_ID] PRIMARY KEY ([ID])";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "ALTER TABLE UserLog ADD [Keywords] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();
                        
                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        vistaDBConn.Dispose();

                    }
                }
                else
                {
                    // In SQL Server the primary key also builds a unique index on ID, clustered
                    // unless the table already has a clustered index.
                    using (SqlConnection sqlConn = new SqlConnection(sFile))
                    using (SqlCommand tCommand = new SqlCommand())
                    {
                        sqlConn.Open();
                        tCommand.Connection = sqlConn;

                        tCommand.CommandText = "ALTER TABLE [UserLog] ADD CONSTRAINT [PK_ID] PRIMARY KEY ([ID])";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "ALTER TABLE UserLog ADD [Keywords] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        sqlConn.Dispose();

                    }
                }

            }
            catch (Exception ex)
            {
                // Failures in either statement end up here; since the key is created first, the
                // log entry alone does not say whether Keywords was added.
                LogError("ChangeDB17to18", ex);
            }

        }

        /// <summary>
        /// Creates the BinaryClasses and BinaryClassifier tables with their indexes; step 19to20
        /// alters both tables and cannot succeed until this step has run.
        /// </summary>
        private static void ChangeDB18to19(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection vistaDBConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand tCommand = new VistaDBCommand())
                    {
                        vistaDBConn.Open();
                        tCommand.Connection = vistaDBConn;
                        //Add Table BinaryClasses
                        tCommand.CommandText = "Create Table [BinaryClasses] ([Class] nvarchar(500) Not Null, [Use] bit NOT NULL DEFAULT (1), [Visible] bit NOT NULL DEFAULT (1))";
                        tCommand.ExecuteNonQuery();
                        // A plain, non-unique index: the same Class value may be stored more than
                        // once.
                        tCommand.CommandText = "CREATE INDEX [IK_BinaryClasses_Class_Class] ON [BinaryClasses]([Class]);";
                        tCommand.ExecuteNonQuery();
                        //Add Table BinaryClassifier
                        tCommand.CommandText = "Create Table [BinaryClassifier] ([Class] nvarchar(500) Not Null,[Phrase] nvarchar(500) Not Null,  [Use] bit NOT NULL DEFAULT (1))";
                        tCommand.ExecuteNonQuery();
                        // Separate single-column indexes on Class and on Phrase, neither unique,
                        // so a lookup by either column alone can use an index.
                        tCommand.CommandText = "CREATE INDEX [IK_BinaryClassifier_Class] ON [BinaryClassifier]([Class]);";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "CREATE INDEX [IK_BinaryClassifier_Phrase] ON [BinaryClassifier]([Phrase]);";
                        tCommand.ExecuteNonQuery();


                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        vistaDBConn.Dispose();

                    }
                }
                else
                {
                    using (SqlConnection sqlConn = new SqlConnection(sFile))
                    using (SqlCommand tCommand = new SqlCommand())
                    {
                        sqlConn.Open();
                        tCommand.Connection = sqlConn;

                        // Same DDL as the VistaDB branch. If either table already exists, Create
                        // Table throws, and the remaining indexes and the version write are
                        // skipped.
                        tCommand.CommandText = "Create Table [BinaryClasses] ([Class] nvarchar(500) Not Null, [Use] bit NOT NULL DEFAULT (1), [Visible] bit NOT NULL DEFAULT (1))";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "CREATE INDEX [IK_BinaryClasses_Class_Class] ON [BinaryClasses]([Class]);";
                        tCommand.ExecuteNonQuery();
                        //Add Table BinaryClassifier
                        tCommand.CommandText = "Create Table [BinaryClassifier] ([Class] nvarchar(500) Not Null,[Phrase] nvarchar(500) Not Null,  [Use] bit NOT NULL DEFAULT (1))";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "CREATE INDEX [IK_BinaryClassifier_Class] ON [BinaryClassifier]([Class]);";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "CREATE INDEX [IK_BinaryClassifier_Phrase] ON [BinaryClassifier]([Phrase]);";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        sqlConn.Dispose();

                    }
                }

            }
            catch (Exception ex)
            {
                LogError("ChangeDB18to19", ex);
            }

        }

        /// <summary>
        /// Adds a nullable Classifier text column to both tables created in 18to19. Run before that
        /// step, the first ALTER fails because BinaryClasses does not exist, and the version is not
        /// changed.
        /// </summary>
        private static void ChangeDB19to20(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection vistaDBConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand tCommand = new VistaDBCommand())
                    {
                        vistaDBConn.Open();
                        tCommand.Connection = vistaDBConn;

                        tCommand.CommandText = "ALTER TABLE [BinaryClasses] ADD [Classifier] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "ALTER TABLE [BinaryClassifier] ADD [Classifier] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        vistaDBConn.Dispose();

                    }
                }
                else
                {
                    using (SqlConnection sqlConn = new SqlConnection(sFile))
                    using (SqlCommand tCommand = new SqlCommand())
                    {
                        sqlConn.Open();
                        tCommand.Connection = sqlConn;

                        // Existing rows in both tables get NULL in Classifier; nothing here fills
                        // the column.
                        tCommand.CommandText = "ALTER TABLE [BinaryClasses] ADD [Classifier] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();
                        tCommand.CommandText = "ALTER TABLE [BinaryClassifier] ADD [Classifier] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        sqlConn.Dispose();

                    }
                }

            }
            catch (Exception ex)
            {
                LogError("ChangeDB19to20", ex);
            }

        }

        /// <summary>
        /// Adds ErrFile and ErrFolder to Errors, both nullable text, with one ALTER statement
        /// listing both columns.
        /// </summary>
        private static void ChangeDB20to21(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection vistaDBConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand tCommand = new VistaDBCommand())
                    {
                        vistaDBConn.Open();
                        tCommand.Connection = vistaDBConn;

                        // vwErrors is not redefined here, so the view from 16to17 does not return
                        // ErrFile or ErrFolder.
                        tCommand.CommandText = "ALTER TABLE [Errors] ADD [ErrFile] NVarChar(MAX) NULL, [ErrFolder] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        vistaDBConn.Dispose();

                    }
                }
                else
                {
                    using (SqlConnection sqlConn = new SqlConnection(sFile))
                    using (SqlCommand tCommand = new SqlCommand())
                    {
                        sqlConn.Open();
                        tCommand.Connection = sqlConn;

                        tCommand.CommandText = "ALTER TABLE [Errors] ADD [ErrFile] NVarChar(MAX) NULL, [ErrFolder] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        sqlConn.Dispose();

                    }
                }

            }
            catch (Exception ex)
            {
                LogError("ChangeDB20to21", ex);
            }

        }


        /// <summary>
        /// Adds Program to Licenses and Application to Errors, both nullable text with no default,
        /// so existing rows hold NULL.
        /// </summary>
        private static void ChangeDB21to22(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection vistaDBConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand tCommand = new VistaDBCommand())
                    {
                        vistaDBConn.Open();
                        tCommand.Connection = vistaDBConn;

                        tCommand.CommandText = "ALTER TABLE [Licenses] ADD [Program] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        // A failure on this second ALTER leaves Licenses.Program already added
                        // while the version stays unchanged.
                        tCommand.CommandText = "ALTER TABLE [Errors] ADD [Application] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        vistaDBConn.Dispose();

                    }
                }
                else
                {
                    using (SqlConnection sqlConn = new SqlConnection(sFile))
                    using (SqlCommand tCommand = new SqlCommand())
                    {
                        sqlConn.Open();
                        tCommand.Connection = sqlConn;

                        tCommand.CommandText = "ALTER TABLE [Licenses] ADD [Program] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "ALTER TABLE [Errors] ADD [Application] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        sqlConn.Dispose();

                    }
                }

            }
            catch (Exception ex)
            {
                LogError("ChangeDB21to22", ex);
            }

        }

        /// <summary>
        /// Adds Application and TagAction to UserLog, then backfills Application for the rows
        /// already present.
        /// </summary>
        private static void ChangeDB22to23(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection vistaDBConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand tCommand = new VistaDBCommand())
                    {
                        vistaDBConn.Open();
                        tCommand.Connection = vistaDBConn;

                        tCommand.CommandText = "ALTER TABLE [UserLog] ADD [Application] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "ALTER TABLE [UserLog] ADD [TagAction] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        // There is no WHERE clause, so every row present at this moment gets
                        // 'FindAlike'. The statement must follow the ALTER that creates the
                        // column. Rows added later are not touched and stay NULL unless their
                        // writer sets Application. TagAction is left NULL for all rows.
                        tCommand.CommandText = "Update [UserLog] Set [Application] = 'FindAlike'";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        vistaDBConn.Dispose();

                    }
                }
                else
                {
                    using (SqlConnection sqlConn = new SqlConnection(sFile))
                    using (SqlCommand tCommand = new SqlCommand())
                    {
                        sqlConn.Open();
                        tCommand.Connection = sqlConn;

                        tCommand.CommandText = "ALTER TABLE [UserLog] ADD [Application] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "ALTER TABLE [UserLog] ADD [TagAction] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();
                        
                        // Same backfill as the VistaDB branch; on a large UserLog it rewrites
                        // every row in a single statement.
                        tCommand.CommandText = "Update [UserLog] Set [Application] = 'FindAlike'";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        sqlConn.Dispose();

                    }
                }

            }
            catch (Exception ex)
            {
                LogError("ChangeDB22to23", ex);
            }

        }

        /// <summary>
        /// Adds a nullable Description text column to ConceptNames; existing concepts get NULL.
        /// </summary>
        private static void ChangeDB23to24(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection vistaDBConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand tCommand = new VistaDBCommand())
                    {
                        vistaDBConn.Open();
                        tCommand.Connection = vistaDBConn;

                        tCommand.CommandText = "ALTER TABLE [ConceptNames] ADD [Description] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();


                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        vistaDBConn.Dispose();

                    }
                }
                else
                {
                    using (SqlConnection sqlConn = new SqlConnection(sFile))
                    using (SqlCommand tCommand = new SqlCommand())
                    {
                        sqlConn.Open();
                        tCommand.Connection = sqlConn;

                        tCommand.CommandText = "ALTER TABLE [ConceptNames] ADD [Description] NVarChar(MAX) NULL";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        sqlConn.Dispose();

                    }
                }

            }
            catch (Exception ex)
            {
                LogError("ChangeDB23to24", ex);
            }

        }


        /// <summary>
        /// Changes data, not schema: it sets the License text of the LicenseTypes row whose ID is
        /// 2.
        /// </summary>
        private static void ChangeDB24to25(string sFile, string NewVer)
        {

            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBConnection vistaDBConn = new VistaDBConnection("Data Source='" + sFile + "'"))
                    using (VistaDBCommand tCommand = new VistaDBCommand())
                    {
                        vistaDBConn.Open();
                        tCommand.Connection = vistaDBConn;

                        // If no row has ID 2, the update affects zero rows without error and the
                        // version is still written. Running it again writes the same value,
                        // leaving the same result.
                        tCommand.CommandText = "Update LicenseTypes Set [License]= 'Desktop Demo' Where ID = 2";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        vistaDBConn.Dispose();

                    }
                }
                else
                {
                    using (SqlConnection sqlConn = new SqlConnection(sFile))
                    using (SqlCommand tCommand = new SqlCommand())
                    {
                        sqlConn.Open();
                        tCommand.Connection = sqlConn;

                        tCommand.CommandText = "Update LicenseTypes Set [License]= 'Desktop Demo' Where ID = 2";
                        tCommand.ExecuteNonQuery();

                        tCommand.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        tCommand.Parameters.AddWithValue("@NewVer", NewVer);
                        tCommand.ExecuteNonQuery();
                        sqlConn.Dispose();

                    }
                }

            }
            catch (Exception ex)
            {
                // As in the other steps, failures are logged and not rethrown, so a failed update
                // of the license row leaves the version unchanged without the caller being told.
                LogError("ChangeDB24to25", ex);
            }

        }

    }
}
