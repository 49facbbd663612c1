using QuickSMSDatabaseConfiguration.Configurations;

namespace QuickSMS.BusinessAccess
{
    public static class GlobalFunctions
    {
        /// <summary>Decrypts a stored password (SMSSettings.UserPassword), as DatabaseSecurity does.</summary>
        public static string Decrypt(string sEncrypted)
        {
            return new DatabaseSecurity().DecryptString(sEncrypted);
        }
    }
}
