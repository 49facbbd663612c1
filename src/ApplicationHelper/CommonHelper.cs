using System;
using System.Net;

namespace ApplicationHelper
{
    public static class CommonHelper
    {
        /// <summary>
        /// Asks the SMS gateway for an account's balance: the credit URL of SMSAPI.API_Credit with
        /// {0} standing for the user name and {1} for the password. Gives the body of the answer,
        /// or an empty string with the message in sError when the request fails.
        /// </summary>
        public static string CheckCreditBalance(string sCreditURL, string sUserName, string sPassword, ref string sError)
        {
            try
            {
                using (WebClient wcGateway = new WebClient())
                {
                    return wcGateway.DownloadString(string.Format(sCreditURL, Uri.EscapeDataString(sUserName), Uri.EscapeDataString(sPassword)));
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return string.Empty;
            }
        }
    }
}
