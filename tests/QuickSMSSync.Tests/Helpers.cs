/*
 * These helpers drive the program from tests and inspect what it did afterwards. Run is the base
 * for every external tool: mono for the jobs, openssl to write encrypted configuration and values,
 * and mysql for MariaDB. SQL Server is reached directly through SqlClient in TSql. Mails are read
 * back as files from Var/mail/new and parsed into Mail objects, and the SMS gateway's state is a
 * JSON file under Var. A test should call ClearMails and write DBConfig.QuickSMS before RunJob,
 * then read Mails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace QuickSMSSync.Tests
{
    /// <summary>
    /// Runs the program's jobs as the scheduler does, beside the hosts that hosts.sh starts, and
    /// reads what they did: the databases, the mails the SMTP replacement kept, the SMS gateway.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// These must match the constants in DatabaseSecurity, because Encrypt and WriteDBConfig
        /// produce text that the program decrypts with those values.
        /// </summary>
        public const string Key = "5175696b534d5353796e632d4442436f6e6669672d4b65792d323032302d3031";
        public const string IV = "5175696b534d532d53796e632d495630";

        /// <summary>
        /// This is the test output folder, where QuickSMSSync.exe is started and where the program
        /// looks for DBConfig.QuickSMS.
        /// </summary>
        public static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// This is two levels above Base. Fixture and T-SQL paths are given relative to it.
        /// </summary>
        public static readonly string Repo = Path.GetFullPath(Path.Combine(Base, "..", ".."));
        /// <summary>
        /// This is the folder shared with the hosts; it holds mail/new and smsgateway.json. The
        /// environment variable overrides the default.
        /// </summary>
        public static readonly string Var = Environment.GetEnvironmentVariable("QUICKSMS_VAR") ?? "/var/tmp/quicksms";
        public static readonly string SqlServerPort = Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433";

        /// <summary>
        /// Subject, To and Cc are null when the header is absent. Body is null when no text/html
        /// part was found.
        /// </summary>
        public class Mail
        {
            public string Subject, To, Cc, Body;
            public List<string> Attachments = new List<string>();
        }

        public static string NewFolder(string sName)
        {
            // A new GUID makes each folder unique, so runs never see each other's files. Nothing
            // here deletes the folders.
            string sPath = Path.Combine(Path.GetTempPath(), "quicksms-tests", sName + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sPath);
            return sPath;
        }

        /// <summary>Runs a command to its end and gives what it printed.</summary>
        public static string Run(string sFile, string sArguments, string sInput = null, int iSeconds = 120, string sFolder = null, string sHome = null)
        {
            // Input, output and error are all redirected. If stdout and stderr were not both
            // drained, a chatty child could fill a pipe and hang.
            ProcessStartInfo psi = new ProcessStartInfo(sFile, sArguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = sFolder ?? Base,
            };
            if (sHome != null)
                psi.EnvironmentVariables["HOME"] = sHome;
            using (Process p = Process.Start(psi))
            {
                StringBuilder sbError = new StringBuilder();
                // Stderr is collected through events while stdout is read asynchronously, so both
                // pipes drain at the same time.
                p.ErrorDataReceived += (s, e) => sbError.AppendLine(e.Data);
                p.BeginErrorReadLine();
                if (sInput != null)
                    p.StandardInput.Write(sInput);
                // Stdin is closed even when no input is given, so tools that read it, such as
                // openssl and mysql, reach end of input.
                p.StandardInput.Close();
                var tOutput = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(iSeconds * 1000))
                {
                    // After a timeout the process is killed and the test fails, instead of waiting
                    // forever.
                    p.Kill();
                    throw new TimeoutException(sFile + " " + sArguments + " did not end in " + iSeconds + " s (a message box?)");
                }
                // The parameterless wait also waits for the asynchronous stderr reads to finish,
                // so sbError is complete before it is used.
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(sFile + " " + sArguments + ": " + sbError + tOutput.Result);
                return tOutput.Result;
            }
        }

        /// <summary>
        /// Starts the program for a job in a working folder (and $HOME, the Personal folder); it
        /// must end by itself.
        /// </summary>
        public static void RunJob(string sJob, string sFolder, string sHome = null, int iSeconds = 240)
        {
            // The path is quoted so that a Base containing spaces still reaches mono as one
            // argument. The job name follows as the program's only argument.
            Run("mono", "\"" + Path.Combine(Base, "QuickSMSSync.exe") + "\" " + sJob, null, iSeconds, sFolder, sHome);
        }

        /// <summary>
        /// Starts a job that stays open on its timer, runs the checks while it is open, then ends it.
        /// </summary>
        public static void RunOpenJob(string sJob, string sFolder, Action actWhileOpen)
        {
            // Nothing is redirected here, so no pipe has to be drained while the checks run.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Base, "QuickSMSSync.exe") + "\" " + sJob)
            {
                UseShellExecute = false,
                WorkingDirectory = sFolder,
            };
            using (Process p = Process.Start(psi))
            {
                try
                {
                    actWhileOpen();
                    // The job should stay open on its timer; exiting before the checks finish
                    // counts as a failure.
                    if (p.HasExited)
                        throw new InvalidOperationException(sJob + " ended by itself with code " + p.ExitCode);
                }
                finally
                {
                    // This runs even when a check throws, so no program instance is left behind.
                    if (!p.HasExited)
                        p.Kill();
                    p.WaitForExit();
                }
            }
        }

        /// <summary>Waits until the condition holds; false when it did not in time.</summary>
        public static bool WaitFor(Func<bool> fnCondition, int iSeconds)
        {
            // Polls every 500 ms until the deadline. With iSeconds 0 the loop body never runs.
            for (DateTime dtEnd = DateTime.UtcNow.AddSeconds(iSeconds); DateTime.UtcNow < dtEnd; System.Threading.Thread.Sleep(500))
            {
                if (fnCondition())
                    return true;
            }
            // One last check after the deadline, so a condition that became true during the final
            // sleep still counts.
            return fnCondition();
        }

        /// <summary>The SMS gateway stand-in's accounts (user name, password, credit); nothing sent yet.</summary>
        public static void SetGatewayAccounts(params object[][] oAccounts)
        {
            // Each account is an array of user name, password and credit, keyed by user name. A
            // repeated user name makes ToDictionary throw. The sent list is reset to empty.
            File.WriteAllText(Path.Combine(Var, "smsgateway.json"), new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "accounts", oAccounts.ToDictionary(a => (string)a[0], a => (object)new Dictionary<string, object> { { "password", a[1] }, { "credit", a[2] } }) },
                { "sent", new object[0] },
            }));
        }

        /// <summary>What the SMS gateway stand-in took: "mobile: message" in order.</summary>
        public static List<string> GatewaySent()
        {
            var dicData = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(Var, "smsgateway.json")));
            // JavaScriptSerializer turns JSON arrays into ArrayList and objects into
            // Dictionary<string, object>. Each entry's mobile and message are joined, for example
            // "98xx: Hello".
            return ((System.Collections.ArrayList)dicData["sent"]).Cast<Dictionary<string, object>>().Select(d => d["mobile"] + ": " + d["message"]).ToList();
        }

        /// <summary>The values of one column of a query on the SQL Server stand-in, comma-separated.</summary>
        public static string TSqlColumn(string sDatabase, string sQry)
        {
            // Only the first column is read, and DBNull becomes an empty string. For example, two
            // rows holding 1 and 0 give "1,0". A query with no result set makes TSql return null,
            // and this line then throws.
            return string.Join(",", TSql(sDatabase, sQry).Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])));
        }

        public static string Encrypt(string sText)
        {
            // -A keeps the base64 on one line, and Trim drops openssl's trailing newline.
            return Run("openssl", "enc -aes-256-cbc -a -A -K " + Key + " -iv " + IV, sText).Trim();
        }

        public static void WriteDBConfig(string sPath, string sConnection, string sProvider)
        {
            // Without -A, openssl wraps the base64 across lines. Convert.FromBase64String skips
            // that whitespace, so the file still decrypts. The Conn_Lcl= and ProviderName= lines
            // are the names DecryptFiletoString looks for.
            File.WriteAllText(sPath, Run("openssl", "enc -aes-256-cbc -a -K " + Key + " -iv " + IV, "Conn_Lcl=" + sConnection + "\nProviderName=" + sProvider + "\n"));
        }

        public static string SqlServerConnection(string sDatabase)
        {
            // Pooling=false makes each disposed connection close on the server instead of going
            // back to a pool.
            return "Data Source=127.0.0.1," + SqlServerPort + ";Initial Catalog=" + sDatabase + ";User ID=sa;Password=x;Pooling=false";
        }

        /// <summary>
        /// A new, empty database on the SQL Server stand-in that DBConfig.QuickSMS beside the
        /// program names, filled from T-SQL files of the repository (batches split on GO lines).
        /// </summary>
        public static void UseQuickSMSDatabase(string sDatabase, params string[] sTSqlFiles)
        {
            MySql("", "DROP DATABASE IF EXISTS `" + sDatabase + "`");
            // The program reads this file from its own base directory, which is Base, so it must
            // be written before RunJob.
            WriteDBConfig(Path.Combine(Base, "DBConfig.QuickSMS"), SqlServerConnection(sDatabase), "System.Data.SqlClient");
            foreach (string sFile in sTSqlFiles)
            {
                // The split is multiline, so a line holding only GO separates batches. For
                // example, "A\nGO\nB" gives "A\n" and "\nB", and each is sent as its own command.
                foreach (string sBatch in Regex.Split(File.ReadAllText(Path.Combine(Repo, sFile)), @"^\s*GO\s*$", RegexOptions.Multiline))
                    TSql(sDatabase, sBatch);
            }
        }

        /// <summary>Runs T-SQL through the SQL Server stand-in; gives the first result set.</summary>
        public static DataTable TSql(string sDatabase, string sQry)
        {
            using (SqlConnection sqlConnection = new SqlConnection(SqlServerConnection(sDatabase)))
            using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(sQry, sqlConnection))
            {
                DataSet dsData = new DataSet();
                sqlAdapter.Fill(dsData);
                // Returns null when the SQL returns no rows set, for example for a plain INSERT.
                return dsData.Tables.Count > 0 ? dsData.Tables[0] : null;
            }
        }

        /// <summary>Runs SQL on MariaDB as root; gives the rows, tab-separated.</summary>
        public static string MySql(string sDatabase, string sSql)
        {
            // -N drops the column names and -B prints tab-separated rows. An empty database name
            // runs the SQL with no default database.
            return Run("mysql", "-N -B " + sDatabase, sSql);
        }

        public static void ClearMails()
        {
            foreach (string sFile in Directory.GetFiles(Path.Combine(Var, "mail", "new")))
                File.Delete(sFile);
        }

        /// <summary>The mails that the SMTP replacement received since ClearMails.</summary>
        public static List<Mail> Mails()
        {
            List<Mail> lstMails = new List<Mail>();
            // Files are sorted by write time, so mails come back in roughly the order they were
            // received.
            foreach (string sFile in Directory.GetFiles(Path.Combine(Var, "mail", "new")).OrderBy(f => File.GetLastWriteTimeUtc(f)))
            {
                // Normalising line ends lets "\n\n" mark the end of headers and lets the header
                // pattern match line by line.
                string sText = File.ReadAllText(sFile).Replace("\r\n", "\n");
                Mail mail = new Mail
                {
                    Subject = Header(sText, "Subject"),
                    To = Header(sText, "To"),
                    Cc = Header(sText, "Cc"),
                };
                Match mBoundary = Regex.Match(sText, "boundary=\"?([^\";\n]+)\"?");
                // The text is split on "--" plus the first boundary found, and the preamble before
                // it is skipped. A mail with no boundary is treated as a single part that includes
                // its headers.
                string[] sParts = mBoundary.Success ? sText.Split(new[] { "--" + mBoundary.Groups[1].Value }, StringSplitOptions.None).Skip(1).ToArray() : new[] { sText };
                foreach (string sPart in sParts)
                {
                    int iBody = sPart.IndexOf("\n\n");
                    if (iBody < 0)
                        continue;
                    string sHead = sPart.Substring(0, iBody);
                    string sBody = sPart.Substring(iBody + 2);
                    Match mName = Regex.Match(sHead, "name=\"?([^\";\n]+)\"?");
                    // A part whose head declares multipart/ is neither the body nor an attachment.
                    if (sHead.Contains("multipart/"))
                        continue;
                    // Any part whose head has name= is an attachment, and only its name is kept.
                    // Otherwise a text/html part becomes the body, decoded from base64 as UTF-8
                    // when it is declared as base64.
                    if (mName.Success)
                        mail.Attachments.Add(mName.Groups[1].Value);
                    else if (sHead.Contains("text/html"))
                        mail.Body = sHead.Contains("base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(sBody.Trim())) : sBody;
                }
                lstMails.Add(mail);
            }
            return lstMails;
        }

        static string Header(string sText, string sName)
        {
            // Matches the header at the start of a line, case-sensitively, and takes the first
            // match anywhere in the text. Folded lines starting with a space or tab are joined:
            // "To: one,\n two" gives "one, two".
            Match m = Regex.Match(sText, "^" + sName + ": (.*(?:\n[ \t].*)*)", RegexOptions.Multiline);
            return m.Success ? m.Groups[1].Value.Replace("\n", "") : null;
        }
    }
}
