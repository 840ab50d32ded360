/*
 * Tests the recovery side of the service: the status summary, paged listing of recovery points,
 * mounting, restoring, canceling a running increment and drive sizes. MakeImages configures and
 * starts CDP, which leaves one image, then asks for increments one at a time and waits for each,
 * returning the images newest first so tests can refer to them by position. Each test compares the
 * service's answers with that list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalviVel.Cdp.Service;
using Xunit;

namespace CdpClientService.Tests
{
    public class RecoveryTests
    {
        /// <summary>Configures and starts CDP and makes increments until there are count images.</summary>
        static List<InterationInfo> MakeImages(RunningService service, int count)
        {
            service.Configure(service.Configuration());
            // Configure already leaves the first image, so a count of 5 takes four increments and
            // a count of 1 takes none.
            for (int made = 1; made < count; made++)
            {
                Assert.Equal(OperationResult.InProgress, service.Client.CreateIncrement());
                // Each image is waited for before the next request, so increments never overlap.
                service.WaitForImages(made + 1);
            }
            // Sorted newest first by creation time; the paging tests rely on these positions.
            return service.Client.ListIncrements().OrderByDescending(i => i.CreatedDateTime).ToList();
        }

        [Fact]
        public void StatusSummaryCarriesTheNewestIncrementAndTheConfiguration()
        {
            using (RunningService service = RunningService.Start())
            {
                List<InterationInfo> newestFirst = MakeImages(service, 2);

                StatusUpdateData summary = service.Client.GetCdpSeriviceStatusSummary(1, 1);
                Assert.Equal(CdpServiceState.Running, summary.Status.CdpServiceState);
                // LastIncrement is the newest image, and the one-item page holds that same image.
                Assert.Equal(newestFirst[0].ImageNumber, summary.LastIncrement.ImageNumber);
                Assert.Equal(newestFirst[0].ImageNumber, summary.IncrementList.IterationInfo.Single().ImageNumber);
                // TotalNumberItems counts every image, not only the ones on the returned page.
                Assert.Equal(2, summary.IncrementList.TotalNumberItems);
                Assert.Equal(service.BackupDrive, summary.ImageConfiguration.BackupDrive);
            }
        }

        [Fact]
        public void RecoveryPointsArePagedNewestFirst()
        {
            using (RunningService service = RunningService.Start())
            {
                List<InterationInfo> newestFirst = MakeImages(service, 5);

                Assert.Equal(5, service.Client.ListIncrements().Count);
                Assert.Equal(newestFirst[0].ImageNumber, service.Client.GetLastIncrement().ImageNumber);
                // The first argument is the page size and the second the page number: with two per
                // page, page 2 holds the third and fourth newest images.
                IterationInfoPage second = service.Client.ListIncrementsByPage(2, 2);
                Assert.Equal(new[] { newestFirst[2].ImageNumber, newestFirst[3].ImageNumber }, second.IterationInfo.Select(i => i.ImageNumber));
                // The oldest image, at index 4, falls on page 3 with two per page (indices 0-1,
                // 2-3, 4), and that page holds only it.
                IterationInfoPage found = service.Client.ListIncrementsByPageAndInterationInfo(2, newestFirst[4]);
                Assert.Equal(3, found.Page);
                Assert.Equal(newestFirst[4].ImageNumber, found.IterationInfo.Single().ImageNumber);
                // Page 4 with two per page would start at index 6, past the five images, so it is
                // empty.
                Assert.Empty(service.Client.ListIncrementsByPage(2, 4).IterationInfo);
            }
        }

        [Fact]
        public void MountAndUnmount()
        {
            using (RunningService service = RunningService.Start())
            {
                // With a count of 1 no increment is made, so this is the image CDP started with.
                InterationInfo image = MakeImages(service, 1)[0];
                string target = Path.Combine(service.Root, "mount");

                Assert.Equal(OperationResult.Success, service.Client.MountDrive(image.ImageSetName, image.ImageNumber, service.ProtectedDrive, target));
                InterationInfo mounted = service.Client.ListMountedDrives().Single();
                Assert.Equal(image.ImageNumber, mounted.ImageNumber);
                // MountedDrives carries the target folder the image was mounted on.
                Assert.Equal(target, mounted.MountedDrives);

                Assert.Equal(OperationResult.Success, service.Client.UnMountDrive(image.ImageSetName, image.ImageNumber));
                Assert.Empty(service.Client.ListMountedDrives());
                // Mounting from an unknown set fails at once instead of answering InProgress.
                Assert.Equal(OperationResult.Failed, service.Client.MountDrive("no-such-set", 0, service.ProtectedDrive, target));
            }
        }

        [Fact]
        public void RestoreCompletesAndAnUnknownSetFails()
        {
            using (RunningService service = RunningService.Start())
            {
                InterationInfo image = MakeImages(service, 1)[0];
                string target = Path.Combine(service.Root, "restored");

                // Restore runs in the background: the call answers InProgress and the test polls
                // GetRestoreStatus for a successful entry at 100 percent.
                Assert.Equal(OperationResult.InProgress, service.Client.RestoreDrive(image.ImageSetName, image.ImageNumber, service.ProtectedDrive, target));
                RunningService.WaitFor(() => service.Client.GetRestoreStatus().Any(s => s.OperationResult == OperationResult.Success && s.PercentDone == 100));
                Assert.Equal("Restore completed", service.Client.GetStatus().StatusMessage);

                // Unlike MountDrive, an unknown set still answers InProgress; the failure shows
                // only later in the status message.
                Assert.Equal(OperationResult.InProgress, service.Client.RestoreDrive("no-such-set", 0, service.ProtectedDrive, target));
                RunningService.WaitFor(() => service.Client.GetStatus().StatusMessage == "Restore failed");
            }
        }

        [Fact]
        public void RunningIncrementShowsProgressAndCanBeCanceled()
        {
            using (RunningService service = RunningService.Start())
            {
                MakeImages(service, 1);
                // Each image manager operation now takes 20 seconds, long enough to see the
                // increment under way and cancel it.
                service.Restart(new Dictionary<string, string> { { "IMAGEMANAGER_OP_SECONDS", "20" } });

                Assert.Equal(OperationResult.InProgress, service.Client.CreateIncrement());
                RunningService.WaitFor(() => service.Client.GetIncrementGenerationStatus().Any(
                    s => s.OperationType == OperationType.Backup && s.OperationResult == OperationResult.InProgress && s.DevicePath == service.ProtectedDrive));

                service.Client.CancelOperation(OperationType.Backup);
                // The status message is checked right away, without polling, so the cancel has
                // taken effect by the time the call returns.
                Assert.Equal("Increment canceled", service.Client.GetStatus().StatusMessage);
                // Only the initial image remains; the canceled increment added none.
                Assert.Single(service.Client.ListIncrements());
            }
        }

        [Fact]
        public void DriveSizeOfAnExistingPathOnly()
        {
            using (RunningService service = RunningService.Start())
            {
                // An existing folder reports a size above zero, while a missing path gives 0
                // instead of an error.
                Assert.True(service.Client.GetDriveSize(service.ProtectedDrive) > 0);
                Assert.Equal(0, service.Client.GetDriveSize(Path.Combine(service.Root, "missing")));
            }
        }
    }
}
