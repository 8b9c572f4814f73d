using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using VistaDB.Provider;
using Xunit;

namespace Global.Tests
{
    /// <summary>
    /// The database jobs: the first run from the template, the schema upgrade, and the SQL that the
    /// program sends to the embedded database.
    /// </summary>
    public class DatabaseTests : CommonTest
    {
        private Label lbl = new Label();

        private void Run(string sql)
        {
            using (var c = new VistaDBConnection(Common.sEnv))
            {
                c.Open();
                new VistaDBCommand(sql, c).ExecuteNonQuery();
            }
        }

        [Fact]
        public void FirstRunCopiesTheTemplateAndLicensesTheDemo()
        {
            Assert.False(FirstRunCreateFailed);
            Assert.True(File.Exists(FirstRunDb));
            Assert.StartsWith("License OK", FirstRunStatus);
            Assert.Equal("3.7", Common.LookupString("Data Source='" + FirstRunDb + "'", "Configuration", "Name", "DBVersion", "Value"));
        }

        [Fact]
        public void UpgradeFromVersion10RunsEveryStep()
        {
            // Take the template back to its 1.0 shape: without what steps 1.0 to 3.7 add.
            Run("DROP INDEX IX_Files_Modified ON Files; DROP INDEX IX_Files_GatherTime_Modified ON Files; DROP INDEX IX_Files_Desc ON Files;" +
                "DROP VIEW vwFiles; DROP VIEW vwFiles2; ALTER TABLE Files DROP COLUMN AUTHOR; ALTER TABLE Files DROP COLUMN LASTEDITEDBY;" +
                "ALTER TABLE Files DROP COLUMN TextExtractDuration; CREATE VIEW vwFiles AS SELECT Files.ID, Folders.FolderName FROM Files INNER JOIN Folders ON Files.FolderID = Folders.FolderID;" +
                "DROP TABLE SourceIndexes; CREATE TABLE SourceIndexes ([ID] Int, [Index] NVarChar(255), [Use] Bit);" +
                "CREATE UNIQUE INDEX PK_SourceIndexes_1 ON SourceIndexes ([ID]); INSERT INTO SourceIndexes VALUES (4, 'Files', True);" +
                "DROP TABLE RunLog; CREATE TABLE RunLog ([ID] Int); DROP TABLE MD5Path; DROP TABLE BinaryClasses; DROP TABLE BinaryClassifier;" +
                "DROP TABLE UserLog; CREATE TABLE UserLog ([ID] Int IDENTITY(1,1) NOT NULL, [UserName] NVarChar(255), [ActionDate] DateTime, [TagPath] NVarChar(MAX), [TagString] NVarChar(MAX), [FileOpened] NVarChar(MAX));" +
                "ALTER TABLE Errors DROP COLUMN ErrFile; ALTER TABLE Errors DROP COLUMN ErrFolder; ALTER TABLE Errors DROP COLUMN Application;" +
                "ALTER TABLE Licenses DROP COLUMN Program; ALTER TABLE ConceptNames DROP COLUMN Description; DROP TABLE AddressComponents; DROP TABLE TagNames;" +
                "DELETE FROM LicenseTypes WHERE ID IN (0, 7, 8); UPDATE LicenseTypes SET License = 'Desktop' WHERE ID = 2;" +
                "DROP TABLE AutoRuleName; DROP TABLE AutoRuleSearch; DROP TABLE Mail; DROP TABLE MailTags; DROP TABLE URL; DROP TABLE URLTags; DROP TABLE PathDesc;" +
                "INSERT INTO ConceptNames (ConceptNamesDisplay, [User], DateAdded) VALUES ('Holiday', 'ann', '2020-05-01 10:00:00');" +
                "UPDATE Configuration SET [Value] = '1.0' WHERE [Name] = 'DBVersion';" +
                "INSERT INTO Configuration ([Name], [Value]) VALUES ('SetTagsLicenseKey', '" + DemoKey + "')");   // a key is held: no demo is issued

            // The first run over it: upgrade, then connect (the chain must not run again).
            Assert.Equal("", Dismissing(() => { Common.CreateFindAlikeDB(Db); Common.SetDBConnection2(lbl); }));
            Assert.Equal(ConnectionState.Open, Common.LocalConnectionVDB.State);   // GetConfig leaves open what it reads through

            Assert.Equal(0, Common.RecordsInTable(Common.sEnv, "Errors"));
            Assert.Equal("3.7", Common.GetConfig(Common.sEnv, "DBVersion"));
            Assert.Equal("Cloud", Common.LookupString(Common.sEnv, "LicenseTypes", "ID", "8", "License"));
            Assert.Equal(10, Common.RecordsInTable(Common.sEnv, "AddressComponents"));
            // TagNames came from ConceptNames with its numbering (Holiday 1, the eight tags that
            // step 3.3 to 3.4 seeds 2 to 9); SourceIndexes numbers on from its highest ID.
            Assert.Equal("", Dismissing(() =>
            {
                Common.AddNewTag("Beach", "", false, "TagNames");
                Run("INSERT INTO SourceIndexes ([Index], [Use]) VALUES ('Mail', 1)");
            }));
            Assert.Equal(10, Common.LookupInteger(Common.sEnv, "TagNames", "ConceptNamesDisplay", "Beach", "ID"));
            Assert.Equal(5, Common.MaxIDFromTable(Common.sEnv, "SourceIndexes", "ID"));
        }

        [Fact]
        public void DataSetsLoadWithGeneratedCommands()
        {
            // A network database of its own, whose shares in use are loaded.
            string network = Path.Combine(Dir, "Network.vdb5");
            File.Copy(Db, network);
            Common.sEnvNetwork = "Data Source='" + network + "'";
            Common.NetworkConnectionVDB.ConnectionString = Common.sEnvNetwork;
            using (var c = new VistaDBConnection(Common.sEnvNetwork))
            {
                c.Open();
                new VistaDBCommand("INSERT INTO LocalShares (ShareName, LocalPath, [Use]) VALUES ('photos', '/srv/photos', 1), ('old', '/srv/old', 0)", c).ExecuteNonQuery();
            }
            Common.bDataSetCreated = false;
            Common.Shares = new DataTable();
            Assert.False(Common.CreateDataset(Common.sEnv, Common.sEnvNetwork));
            Assert.Equal("/srv/photos", Assert.Single(Common.Shares.Select())["LocalPath"]);
            // A share's own folder is the share; a sibling folder that only starts with its name is not.
            Assert.Equal(@"\\" + Common.NetworkMachineName + @"\photos", Common.ShowAsShare("/srv/photos"));
            Assert.Equal("/srv/photos2", Common.ShowAsShare("/srv/photos2"));
            // An insert through the local connection string lands in the local database; without a
            // value, RecordExists looks for a row whose field is empty.
            Assert.True(Common.RecordInsert(Common.sEnv, "LocalShares", "ShareName", "local"));
            Assert.True(Common.RecordExists(Common.sEnv, "LocalShares", "ShareName", "local"));
            Assert.False(Common.RecordExists(Common.sEnvNetwork, "LocalShares", "LocalPath", bShowErrScreen: false));
            Assert.Equal("ID", Common.TextRegex.Tables["TextRegex"].PrimaryKey[0].ColumnName);
            Assert.Equal(typeof(int), Common.SourceIndexes.Tables["SourceIndexes"].Columns["ID"].DataType);
        }
    }
}
