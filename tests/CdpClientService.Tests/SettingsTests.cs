/*
 * Exercises the service's notification and performance settings through its client, and checks the
 * built-in default notification messages. The mail test opens a loopback listener and points the
 * notification settings at it. ReceiveMail then acts as a minimal SMTP server, so the mail sent
 * after an increment can be read back. Each service-backed test starts its own RunningService in a
 * using block. The listener is stopped in a finally block whether or not the assertions pass.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TalviVel.Cdp.Service;
using Xunit;

namespace CdpClientService.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void DefaultNotificationsHaveAMessageForEveryReportedCondition()
        {
            // These conditions are excluded from the check; every other CdpCondition value must
            // have a default message.
            CdpCondition[] unreported = { CdpCondition.NotBackedup, CdpCondition.DestinationDriveNotAvailable, CdpCondition.BackupDriveNotAvailable,
                                          CdpCondition.MissedMount, CdpCondition.MissedRestore, CdpCondition.ImageDirectoryMissing };
            NotificationConfiguration defaults = NotificationConfiguration.DefaultSetting();

            // Except removes the excluded conditions from all enum values, so a newly added enum
            // member is checked unless it is also added to that list.
            foreach (CdpCondition condition in Enum.GetValues(typeof(CdpCondition)).Cast<CdpCondition>().Except(unreported))
            {
                NotificationItem item = defaults.GetNotificationItem(condition);
                // The condition name goes into the failure text so a failing run names the
                // condition that lacks a message.
                Assert.True(item != null && !string.IsNullOrEmpty(item.Message), condition + " has no message");
            }
        }

        [Fact]
        public void NotificationSettingsRoundTripAndACompletedIncrementIsMailed()
        {
            // Port 0 lets the OS pick a free port; the chosen port is read back from LocalEndpoint
            // when the mail settings are filled in.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (RunningService service = RunningService.Start())
                {
                    service.Configure(service.Configuration());
                    NotificationConfiguration settings = service.Client.GetDefaultNotificationConfiguration();
                    settings.FromAddress = "cdp@localhost";
                    settings.RecipientAddresses = "admin@localhost";
                    settings.OutgoingMailServer = "127.0.0.1";
                    settings.OutgoingMailPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                    settings.NotifySuccessfulCompletion = true;
                    service.Client.CreateNotificationConfiguration(settings);

                    // Reading the settings back shows they were stored; NotifyWarning was left as
                    // the default returned by the service and is expected to be off.
                    NotificationConfiguration current = service.Client.GetCurrentNotificationConfiguration();
                    Assert.Equal("admin@localhost", current.RecipientAddresses);
                    Assert.Equal(settings.OutgoingMailPort, current.OutgoingMailPort);
                    Assert.True(current.NotifySuccessfulCompletion);
                    Assert.False(current.NotifyWarning);

                    service.Client.CreateIncrement();
                    // Pending turns true once the service has opened a connection to the listener;
                    // only then is the connection accepted and the mail read.
                    RunningService.WaitFor(() => listener.Pending());
                    // The mailed subject line must carry the message configured for
                    // IncrementCompleted.
                    Assert.Contains("Subject: " + current.GetNotificationItem(CdpCondition.IncrementCompleted).Message, ReceiveMail(listener));
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>Takes one message as a mail server would and returns its text.</summary>
        static string ReceiveMail(TcpListener listener)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                // The server speaks first with a 220 greeting, as an SMTP client waits for it
                // before sending commands.
                writer.WriteLine("220 localhost ready");
                string message = string.Empty;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string command = line.ToUpperInvariant();
                    // Commands are matched on the upper-cased line, so case does not matter;
                    // anything other than DATA or QUIT, such as HELO or RCPT TO, just gets 250.
                    if (command.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        // A line holding only "." ends the body; body lines are joined with "\n"
                        // rather than the CRLF they arrived with.
                        while ((line = reader.ReadLine()) != null && line != ".")
                            message += line + "\n";
                        writer.WriteLine("250 queued");
                    }
                    else if (command.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 bye");
                        // The loop also ends when the client closes the stream and ReadLine
                        // returns null; if DATA never arrived, the returned text is empty.
                        break;
                    }
                    else
                        writer.WriteLine("250 ok");
                }
                return message;
            }
        }

        [Fact]
        public void PerformanceSettingsHaveDefaultsAndRoundTrip()
        {
            using (RunningService service = RunningService.Start())
            {
                PerformanceConfiguration defaults = service.Client.GetDefaultPerformanceConfiguration();
                // The expected defaults are High disk access priority and a WriteInactivityRetry
                // of 5.
                Assert.Equal(DiskAccessPriorityLevel.High, defaults.DiskAccessPriority);
                Assert.Equal(5, defaults.WriteInactivityRetry);

                // Both values differ from the defaults, so the assertions below can only pass if
                // the stored settings are the ones read back.
                service.Client.CreatePerformanceConfiguration(new PerformanceConfiguration { DiskAccessPriority = DiskAccessPriorityLevel.Low, WriteInactivityRetry = 2 });
                PerformanceConfiguration current = service.Client.GetCurrentPerformanceConfiguration();
                Assert.Equal(DiskAccessPriorityLevel.Low, current.DiskAccessPriority);
                Assert.Equal(2, current.WriteInactivityRetry);
            }
        }
    }
}
