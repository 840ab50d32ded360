/*
 * Sends one plain-text message over SMTP using the server, optional port, sender and credentials
 * from a NotificationConfiguration, and returns true once SmtpClient.Send returns; exceptions from
 * Send reach the caller.
 */
using System.Net.Mail;

namespace TalviVel.Cdp.Service
{
    public static class EMailHelper
    {
        public static bool Send(string toAddresses, string subject, string body, NotificationConfiguration notifyConfig)
        {
            bool sent = false;

            // prior to configuration the n/w stuff would crash
            // prevent crash by checking if all required
            // parameters are provided
            if (!string.IsNullOrEmpty(notifyConfig.FromAddress) &&
                !string.IsNullOrEmpty(notifyConfig.RecipientAddresses) &&
                !string.IsNullOrEmpty(notifyConfig.OutgoingMailServer))
            {
                using (SmtpClient client = new SmtpClient())
                {
                    client.Host = notifyConfig.OutgoingMailServer;

                    // A port of 0 leaves SmtpClient on its default port.
                    if (notifyConfig.OutgoingMailPort != 0)
                    {
                        client.Port = notifyConfig.OutgoingMailPort;
                    }

                    client.Credentials = notifyConfig.UserCredential;
                    // The message goes to toAddresses; RecipientAddresses is only tested for being
                    // non-empty.
                    client.Send(notifyConfig.FromAddress, toAddresses, subject, body);
                    sent = true;
                }
            }

            return sent;
        }
    }
}
