/*
 * Checks how the service reports a backup set whose surroundings change under it: a deleted backup
 * folder, a deleted protected drive, and a set disabled while the service is down. Each test
 * starts a fresh service, configures and starts CDP, changes files on disk, then asks for an
 * increment and polls GetStatus until the expected status message or type appears. EventLogEntries
 * counts the event log files that mention a message, so a test can check that a status was logged
 * at all or exactly once.
 */
using System.IO;
using System.Linq;
using TalviVel.Cdp.Service;
using Xunit;

namespace CdpClientService.Tests
{
    public class ConditionTests
    {
        [Fact]
        public void MissingBackupLocationMakesTheSetUnavailable()
        {
            using (RunningService service = RunningService.Start())
            {
                service.Configure(service.Configuration());
                // BackupDrive ends with a slash, so plain concatenation with the set name gives
                // the set's folder; the recursive delete removes the image CDP started with.
                Directory.Delete(service.BackupDrive + service.Client.GetLastIncrement().ImageSetName, true);

                // The increment is expected to fail, so the test polls the status message instead
                // of waiting for a new image.
                service.Client.CreateIncrement();
                RunningService.WaitFor(() => service.Client.GetStatus().StatusMessage == "Backup set is unavailable");

                CdpServiceStatus status = service.Client.GetStatus();
                Assert.Contains("backup location is no longer available", status.StausDescription);
                // Only the initial image remains, so the failed increment added nothing.
                Assert.Single(service.Client.ListIncrements());
                Assert.NotEqual(0, EventLogEntries(service, status.StatusMessage));
            }
        }

        [Fact]
        public void ReducedSetStillTakesIncrementsAndIsLoggedOnce()
        {
            using (RunningService service = RunningService.Start())
            {
                service.Configure(service.Configuration());
                // The protected drive's folder is still empty here, so a non-recursive delete is
                // enough while the set keeps running.
                Directory.Delete(service.ProtectedDrive);

                // Two increments take the count from 1 to 2 and then 3, each waited for, so the
                // set still takes increments without its drive.
                for (int images = 2; images <= 3; images++)
                {
                    service.Client.CreateIncrement();
                    service.WaitForImages(images);
                }

                RunningService.WaitFor(() => service.Client.GetStatus().StatusMessage == "Backup set is reduced");
                // Exactly one file holds the message: two increments on the reduced set do not log
                // it twice.
                Assert.Equal(1, EventLogEntries(service, "Backup set is reduced"));
            }
        }

        [Fact]
        public void DisabledSetWhileSuspendedIsReportedInsteadOfIncremented()
        {
            using (RunningService service = RunningService.Start())
            {
                service.Configure(service.Configuration());
                string set = service.Client.GetLastIncrement().ImageSetName;
                Assert.True(service.Client.SuspendIncrementGeneration());

                // The image manager disables the set while the service is down: its line in the
                // stand-in's state file ends with the disabled flag.
                string state = Path.Combine(service.Root, "imagemanager", "state.txt");
                // Each tab-delimited line naming the set has its last character replaced with 1;
                // lines of other sets are written back unchanged.
                File.WriteAllLines(state, File.ReadAllLines(state).Select(line => line.Contains("\t" + set + "\t") ? line.Substring(0, line.Length - 1) + "1" : line));
                // Restart keeps the same files, so the service reads the changed state when it
                // starts.
                service.Restart();
                Assert.Equal(CdpServiceState.Suspended, service.Client.GetStatus().CdpServiceState);

                service.Client.CreateIncrement();
                // The increment request ends in an error status rather than a new image.
                RunningService.WaitFor(() => service.Client.GetStatus().CdpServiceStatusType == CdpServiceStatusType.Error);
                CdpServiceStatus status = service.Client.GetStatus();
                Assert.Equal(CdpServiceState.Stopped, status.CdpServiceState);
                Assert.Contains("Set is disabled", status.StausDescription);
            }
        }

        static int EventLogEntries(RunningService service, string message)
        {
            // Counts files, not occurrences, so a file holding the message twice counts once;
            // every subfolder of the event log folder is searched.
            return Directory.GetFiles(service.EventLogFolder, "*", SearchOption.AllDirectories).Count(file => File.ReadAllText(file).Contains(message));
        }
    }
}
