using System;
using System.Data;
using System.IO;
using Xunit;

namespace Global.Tests
{
    public class SettingsTests : CommonTest
    {
        [Fact]
        public void SavedSettingIsReadBackFromTheDatabase()
        {
            Common.SetConfig(Common.sEnv, "txtFacetFolder", "/data/OneDrive/Tags");
            Common.SetConfig(Common.sEnv, "txtFacetFolder", "/data/OneDrive/Facets");
            Common.ConfigVDB.Clear();   // read the file, not the cache

            Assert.Equal("/data/OneDrive/Facets", Common.GetFacetFolder());
            Assert.Equal("", Common.GetConfig(Common.sEnv, "NoSuchSetting"));
        }

        [Fact]
        public void LogErrorWritesAnErrorsRow()
        {
            int before = Common.MaxIDFromTable(Common.sEnv, "Errors", "ID");
            try { throw new InvalidOperationException("disk full"); }
            catch (Exception ex) { Common.LogError("Copy failed", ex, "copying a.jpg", "Warning", false, -1, "a.jpg", "/photos"); }

            string err = "";
            DataTable dt = Common.GetFromDB(Common.sEnv, "Select ErrorText, ErrorType, ExceptionMessage, ErrFile, ErrFolder from Errors", ref err);
            Assert.Equal("", err);
            DataRow row = Assert.Single(dt.Select());
            Assert.Equal(new object[] { "Copy failed", "Warning", "disk full", "a.jpg", "/photos" }, row.ItemArray);
            Assert.True(Common.MaxIDFromTable(Common.sEnv, "Errors", "ID") > before);
        }

        [Fact]
        public void ConnectionTestFailsForAMissingDatabase()
        {
            Assert.True(Common.TestConnection(Common.sEnv));
            Assert.False(Common.TestConnection("Data Source='" + Dir + "/missing.vdb5'"));
        }
    }
}
