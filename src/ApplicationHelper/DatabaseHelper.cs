using System;
using System.Data.Common;

namespace ApplicationHelper
{
    /// <summary>
    /// The QuickSMS database that frmMain_Load reads from DBConfig.QuickSMS.
    /// </summary>
    public static class DatabaseHelper
    {
        public static string QuickSMSConnectionString { get; set; }

        public static string QuickSMSDatabaseProvider { get; set; }

        /// <summary>
        /// True when a connection with QuickSMSDatabaseProvider opens on the given string.
        /// </summary>
        public static bool IsConnectionExists(string sConnection)
        {
            try
            {
                using (DbConnection dbConnection = DbProviderFactories.GetFactory(QuickSMSDatabaseProvider).CreateConnection())
                {
                    dbConnection.ConnectionString = sConnection;
                    dbConnection.Open();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
