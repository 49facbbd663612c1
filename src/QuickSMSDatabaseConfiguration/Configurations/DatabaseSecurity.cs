using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuickSMSDatabaseConfiguration.Configurations
{
    /// <summary>
    /// Reads the encrypted settings of the program: DBConfig.QuickSMS beside the executable and
    /// encrypted passwords. The text is AES-256-CBC with PKCS#7 padding in base64, the form that
    /// `openssl enc -aes-256-cbc -a -K KEY -iv IV` writes with the key and IV below (README).
    /// </summary>
    public class DatabaseSecurity
    {
        const string sKeyHex = "5175696b534d5353796e632d4442436f6e6669672d4b65792d323032302d3031";
        const string sIVHex = "5175696b534d532d53796e632d495630";

        /// <summary>The QuickSMS connection string, from the line Conn_Lcl=... of DBConfig.QuickSMS.</summary>
        public string Conn_Lcl { get; set; }

        /// <summary>Its provider name, from the line ProviderName=... of DBConfig.QuickSMS.</summary>
        public string ProviderName { get; set; }

        /// <summary>
        /// Decrypts DBConfig.QuickSMS beside the executable, sets Conn_Lcl and ProviderName from
        /// its Name=Value lines and gives the decrypted text.
        /// </summary>
        public string DecryptFiletoString()
        {
            string sText = DecryptString(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBConfig.QuickSMS")));
            foreach (string sLine in sText.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int iEqual = sLine.IndexOf('=');
                if (iEqual <= 0)
                    continue;
                string sName = sLine.Substring(0, iEqual).Trim();
                string sValue = sLine.Substring(iEqual + 1).Trim();
                if (sName == "Conn_Lcl")
                    Conn_Lcl = sValue;
                else if (sName == "ProviderName")
                    ProviderName = sValue;
            }
            return sText;
        }

        /// <summary>Decrypts one base64 text of this scheme.</summary>
        public string DecryptString(string sEncrypted)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform ctDecryptor = aes.CreateDecryptor(FromHex(sKeyHex), FromHex(sIVHex)))
            {
                byte[] bEncrypted = Convert.FromBase64String(sEncrypted);
                return Encoding.UTF8.GetString(ctDecryptor.TransformFinalBlock(bEncrypted, 0, bEncrypted.Length));
            }
        }

        static byte[] FromHex(string sHex)
        {
            byte[] bValue = new byte[sHex.Length / 2];
            for (int i = 0; i < bValue.Length; i++)
                bValue[i] = Convert.ToByte(sHex.Substring(i * 2, 2), 16);
            return bValue;
        }
    }
}
