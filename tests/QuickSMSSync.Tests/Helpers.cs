using System;
using System.Diagnostics;
using System.IO;

namespace QuickSMSSync.Tests
{
    /// <summary>Folders, and the encryption the README gives for DBConfig.QuickSMS (openssl).</summary>
    public static class Helpers
    {
        public const string Key = "5175696b534d5353796e632d4442436f6e6669672d4b65792d323032302d3031";
        public const string IV = "5175696b534d532d53796e632d495630";

        public static string NewFolder(string sName)
        {
            string sPath = Path.Combine(Path.GetTempPath(), "quicksms-tests", sName + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sPath);
            return sPath;
        }

        /// <summary>Runs a command to its end and gives what it printed.</summary>
        public static string Run(string sFile, string sArguments, string sInput = null, int iSeconds = 120)
        {
            ProcessStartInfo psi = new ProcessStartInfo(sFile, sArguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(psi))
            {
                if (sInput != null)
                    p.StandardInput.Write(sInput);
                p.StandardInput.Close();
                string sOutput = p.StandardOutput.ReadToEnd();
                string sError = p.StandardError.ReadToEnd();
                if (!p.WaitForExit(iSeconds * 1000))
                {
                    p.Kill();
                    throw new TimeoutException(sFile + " " + sArguments);
                }
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(sFile + " " + sArguments + ": " + sError + sOutput);
                return sOutput;
            }
        }

        public static string Encrypt(string sText)
        {
            return Run("openssl", "enc -aes-256-cbc -a -A -K " + Key + " -iv " + IV, sText).Trim();
        }

        public static void WriteDBConfig(string sPath, string sConnection, string sProvider)
        {
            File.WriteAllText(sPath, Run("openssl", "enc -aes-256-cbc -a -K " + Key + " -iv " + IV, "Conn_Lcl=" + sConnection + "\nProviderName=" + sProvider + "\n"));
        }
    }
}
