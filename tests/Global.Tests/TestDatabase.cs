using Global;

namespace Global.Tests
{
    /// <summary>Points Common at a database file, local and network on the same file, as the tag editor's first run sets them.</summary>
    public static class TestDatabase
    {
        public static void Use(string db)
        {
            Common.sEnv = Common.sEnvNetwork = "Data Source='" + db + "'";
            Common.LocalConnectionVDB.Close();
            Common.NetworkConnectionVDB.Close();
            Common.LocalConnectionVDB.ConnectionString = Common.sEnv;
            Common.NetworkConnectionVDB.ConnectionString = Common.sEnv;
            Common.bLocalVista = Common.bNetworkVista = true;
            Common.ConfigVDB.Clear();
        }
    }
}
