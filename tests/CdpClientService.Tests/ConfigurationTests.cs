/*
 * Exercises the configuration calls through the client: creating, saving, replacing and deleting a
 * configuration, plus the weekly rebaseline arithmetic of CdpImageConfiguration. Most tests start
 * a fresh service, build a configuration with RunningService.Configuration, and compare what
 * GetCurrentImageConfiguration or GetPreviousImageConfiguration returns afterwards. The last test
 * runs without a service and calls SetNextBaselineTime directly.
 */
using System;
using System.Linq;
using TalviVel.Cdp.Service;
using Xunit;

namespace CdpClientService.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void CreateConfigurationPreparesSetsAndSavesIt()
        {
            using (RunningService service = RunningService.Start())
            {
                CdpImageConfiguration config = service.Configuration();
                // Creating only prepares the configuration and does not start CDP, so the state
                // stays Stopped and StartCdp is offered as the next action.
                OperationStatus created = service.Client.CreateCdpConfiguationImage(config);

                Assert.Equal(OperationResult.Success, created.OperationResult);
                CdpServiceStatus status = service.Client.GetStatus();
                Assert.Equal(CdpServiceState.Stopped, status.CdpServiceState);
                Assert.Equal(CdpServiceStatusType.Good, status.CdpServiceStatusType);
                Assert.Contains(CdpResolutionActionType.StartCdp, status.ResolutionActions);
                CdpImageConfiguration current = service.Client.GetCurrentImageConfiguration();
                Assert.Equal(config.BackupDrive, current.BackupDrive);
                Assert.Equal(config.Interval, current.Interval);
                Assert.Equal(config.ProtectedDrives[0].Drive, current.ProtectedDrives[0].Drive);
                // Creation alone leaves two image sets, though no increment has been started.
                Assert.Equal(2, service.Client.ListImageSets().Count);
            }
        }

        [Fact]
        public void SaveChangesTheIntervalButNotTheDrives()
        {
            using (RunningService service = RunningService.Start())
            {
                CdpImageConfiguration config = service.Configuration(service.ProtectedDrive, service.SecondDrive);
                service.Client.CreateCdpConfiguationImage(config);

                // Only the interval differs from the saved configuration, so this save is
                // accepted.
                config.Interval = 7200;
                Assert.Equal(OperationResult.Success, service.Client.SaveCdpConfiguationImage(config).OperationResult);
                Assert.Equal(7200, service.Client.GetCurrentImageConfiguration().Interval);

                CdpImageConfiguration otherBackup = service.Configuration(service.ProtectedDrive, service.SecondDrive);
                // Pointing the backup at another folder, the protected drive with a trailing
                // slash, is refused with this exact message.
                otherBackup.BackupDrive = service.ProtectedDrive + "/";
                OperationStatus refused = service.Client.SaveCdpConfiguationImage(otherBackup);
                Assert.Equal(OperationResult.Failed, refused.OperationResult);
                Assert.Equal("Invalid Configuration to save.", refused.Message);

                // The same two drives in swapped order also count as a change and are refused.
                CdpImageConfiguration reordered = service.Configuration(service.SecondDrive, service.ProtectedDrive);
                Assert.Equal(OperationResult.Failed, service.Client.SaveCdpConfiguationImage(reordered).OperationResult);
                // Refused saves leave the earlier interval of 7200 in place.
                Assert.Equal(7200, service.Client.GetCurrentImageConfiguration().Interval);
            }
        }

        [Fact]
        public void PreviousConfigurationIsTheOneReplaced()
        {
            using (RunningService service = RunningService.Start())
            {
                // The first creation replaces nothing, so there is no previous configuration.
                service.Client.CreateCdpConfiguationImage(service.Configuration(1800));
                Assert.Null(service.Client.GetPreviousImageConfiguration());

                // A second creation moves the 1800-second configuration to previous and makes the
                // 900-second one current.
                service.Client.CreateCdpConfiguationImage(service.Configuration(900));
                Assert.Equal(1800, service.Client.GetPreviousImageConfiguration().Interval);
                Assert.Equal(900, service.Client.GetCurrentImageConfiguration().Interval);
            }
        }

        [Fact]
        public void DeleteIsRefusedWhileRunningAndAllowedWhenStopped()
        {
            using (RunningService service = RunningService.Start())
            {
                // Configure leaves CDP running, the state in which deletion is refused.
                service.Configure(service.Configuration());

                Assert.Equal(OperationResult.Failed, service.Client.DeleteCurrentCdpConfigurationImage().OperationResult);
                Assert.NotNull(service.Client.GetCurrentImageConfiguration());

                Assert.True(service.Client.StopIncrementGeneration());
                // Stopping is not immediate, so deletion is tried only once the state reads
                // Stopped.
                RunningService.WaitFor(() => service.Client.GetStatus().CdpServiceState == CdpServiceState.Stopped);
                Assert.Equal(OperationResult.Success, service.Client.DeleteCurrentCdpConfigurationImage().OperationResult);
                Assert.Null(service.Client.GetCurrentImageConfiguration());
            }
        }

        [Fact]
        public void NextBaselineTimeWrapsIntoNextWeek()
        {
            // Example: on a Wednesday the rebaseline falls on Tuesday at 10:00, already past this
            // week, so the next one is today plus six days at 10:00.
            CdpImageConfiguration config = new CdpImageConfiguration();
            DateTime yesterday = DateTime.Today.AddDays(-1);
            config.RebaselineTimes.Add(new CdpRebaseline(yesterday.DayOfWeek, yesterday.AddHours(10)));
            config.SetNextBaselineTime();
            Assert.Equal(DateTime.Today.AddDays(6).AddHours(10), config.NextBaselineTime);

            // A time one minute ago on today's weekday has also passed, so the next baseline is a
            // full week ahead; only the date is compared, leaving the time part free.
            DateTime passed = DateTime.Now.AddMinutes(-1);
            config.RebaselineTimes[0] = new CdpRebaseline(passed.DayOfWeek, passed);
            config.SetNextBaselineTime();
            Assert.Equal(passed.AddDays(7).Date, config.NextBaselineTime.Date);
        }
    }
}
