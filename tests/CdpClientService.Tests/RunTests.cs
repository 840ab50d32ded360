/*
 * Tests how CDP runs once configured: delayed and immediate starts, stop, suspend and resume,
 * increments on demand and on schedule, and rebaselines that begin new image sets. Each test
 * starts a fresh service, configures it through RunningService, then drives it through the client
 * and polls its status, image list or newest image until the expected state appears. Intervals of
 * one or two seconds and rebaseline times a few seconds ahead keep the scheduled cases short, and
 * Restart with IMAGEMANAGER_OP_SECONDS slows image manager operations where an increment must run
 * long.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TalviVel.Cdp.Service;
using Xunit;

namespace CdpClientService.Tests
{
    public class RunTests
    {
        [Fact]
        public void DelayedStartIsPendingUntilTheNextBaseline()
        {
            using (RunningService service = RunningService.Start())
            {
                CdpImageConfiguration config = service.Configuration();
                // A rebaseline four seconds ahead becomes the next baseline time that the delayed
                // start waits for.
                DateTime soon = DateTime.Now.AddSeconds(4);
                config.RebaselineTimes.Add(new CdpRebaseline(soon.DayOfWeek, soon));
                service.Client.CreateCdpConfiguationImage(config);

                // With true the start is delayed: it answers Success at once and leaves the state
                // Pending, while an immediate start answers InProgress.
                Assert.Equal(OperationResult.Success, service.Client.StartIncrementGeneration(true));
                Assert.Equal(CdpServiceState.Pending, service.Client.GetStatus().CdpServiceState);
                RunningService.WaitFor(() => service.Client.GetStatus().CdpServiceState == CdpServiceState.Running);
                // The first image after the wait is number 0, the start of a set.
                Assert.Equal(0, service.Client.GetLastIncrement().ImageNumber);
            }
        }

        [Fact]
        public void StopDisablesTheCurrentSet()
        {
            using (RunningService service = RunningService.Start())
            {
                service.Configure(service.Configuration());

                Assert.True(service.Client.StopIncrementGeneration());
                RunningService.WaitFor(() => service.Client.GetStatus().CdpServiceState == CdpServiceState.Stopped);
                // Stopping marks the current set disabled, which shows on the newest image.
                Assert.True(service.Client.GetLastIncrement().Disabled);
            }
        }

        [Fact]
        public void ScheduledIncrementsResumeAfterStopAndStart()
        {
            using (RunningService service = RunningService.Start())
            {
                // An interval of 2 seconds makes scheduled increments arrive quickly.
                service.Configure(service.Configuration(2));
                string first = service.Client.GetLastIncrement().ImageSetName;
                service.Client.StopIncrementGeneration();
                RunningService.WaitFor(() => service.Client.GetStatus().CdpServiceState == CdpServiceState.Stopped);

                // Starting again after a stop answers InProgress, and the newest image then
                // belongs to a set other than the first.
                Assert.Equal(OperationResult.InProgress, service.Client.StartIncrementGeneration(false));
                string set = service.WaitForNewSet(first).ImageSetName;
                // Three images in the new set show that the schedule kept firing after CDP started
                // again, beyond the set's first image.
                RunningService.WaitFor(() => service.Client.ListIncrements().Count(i => i.ImageSetName == set) >= 3);
            }
        }

        [Fact]
        public void SuspendAndResume()
        {
            using (RunningService service = RunningService.Start())
            {
                service.Client.CreateCdpConfiguationImage(service.Configuration());
                // Suspend is refused while CDP has not been started for the configuration.
                Assert.False(service.Client.SuspendIncrementGeneration());

                // Configure creates the configuration again and starts CDP, after which suspend
                // succeeds.
                service.Configure(service.Configuration());
                Assert.True(service.Client.SuspendIncrementGeneration());
                Assert.Equal(CdpServiceState.Suspended, service.Client.GetStatus().CdpServiceState);
                Assert.True(service.Client.ResumeIncrementGeneration());
                Assert.Equal(CdpServiceState.Running, service.Client.GetStatus().CdpServiceState);
            }
        }

        [Fact]
        public void IncrementOnDemandAddsAnImage()
        {
            using (RunningService service = RunningService.Start())
            {
                service.Configure(service.Configuration());

                Assert.Equal(OperationResult.InProgress, service.Client.CreateIncrement());
                // After the on-demand increment the images are numbered 0 and 1.
                Assert.Equal(1, service.WaitForImages(2).Max(i => i.ImageNumber));
                RunningService.WaitFor(() => service.Client.GetStatus().StatusMessage == "Increment completed");
                Assert.Equal(CdpServiceState.Running, service.Client.GetStatus().CdpServiceState);
            }
        }

        [Fact]
        public void IncrementWhileSuspendedStaysSuspended()
        {
            using (RunningService service = RunningService.Start())
            {
                service.Configure(service.Configuration());
                service.Client.SuspendIncrementGeneration();

                // An on-demand increment is still accepted while suspended and adds an image, but
                // the state stays Suspended.
                Assert.Equal(OperationResult.InProgress, service.Client.CreateIncrement());
                service.WaitForImages(2);
                RunningService.WaitFor(() => service.Client.GetStatus().StatusMessage == "CDP is suspended");
                Assert.Equal(CdpServiceState.Suspended, service.Client.GetStatus().CdpServiceState);
            }
        }

        [Fact]
        public void ScheduledIncrementsRunOnlyWhileRunning()
        {
            using (RunningService service = RunningService.Start())
            {
                service.Configure(service.Configuration(2));

                // Three images within the wait show that the 2-second schedule is firing.
                service.WaitForImages(3);
                Assert.True(service.Client.SuspendIncrementGeneration());
                // An increment under way when suspending may still finish.
                Thread.Sleep(1000);
                int suspended = service.Client.ListIncrements().Count;
                // 4.5 seconds spans two more 2-second intervals; an unchanged count shows that
                // suspension halted the schedule.
                Thread.Sleep(4500);
                Assert.Equal(suspended, service.Client.ListIncrements().Count);
            }
        }

        [Fact]
        public void IncrementLongerThanTheIntervalIsReported()
        {
            using (RunningService service = RunningService.Start())
            {
                service.Configure(service.Configuration(1));
                // With a 1-second interval and each image manager operation taking 1.5 seconds, a
                // scheduled increment outlasts its interval and the service reports it.
                service.Restart(new Dictionary<string, string> { { "IMAGEMANAGER_OP_SECONDS", "1.5" } });

                RunningService.WaitFor(() => service.Client.GetStatus().StatusMessage == "Increment ran too long");
            }
        }

        [Fact]
        public void RebaselineStartsANewSetAndKeepsTheOldOne()
        {
            using (RunningService service = RunningService.Start())
            {
                service.Configure(service.Configuration());
                string first = service.Client.GetLastIncrement().ImageSetName;

                // Rebaseline answers InProgress; the newest image later belongs to a new set and
                // is numbered 0.
                Assert.Equal(OperationResult.InProgress, service.Client.Rebaseline());
                Assert.Equal(0, service.WaitForNewSet(first).ImageNumber);
                // The old set is still listed after the rebaseline.
                Assert.Contains(service.Client.ListImageSets(), s => s.Name == first);
            }
        }

        [Fact]
        public void ScheduledRebaselineRunsAtItsTime()
        {
            using (RunningService service = RunningService.Start())
            {
                CdpImageConfiguration config = service.Configuration();
                DateTime soon = DateTime.Now.AddSeconds(4);
                // A rebaseline four seconds ahead on today's weekday is expected to start a new
                // set without any call from the test.
                config.RebaselineTimes.Add(new CdpRebaseline(soon.DayOfWeek, soon));
                service.Configure(config);
                string first = service.Client.GetLastIncrement().ImageSetName;

                service.WaitForNewSet(first);
            }
        }

        [Fact]
        public void OverdueRebaselineIsCaughtUpAtStart()
        {
            using (RunningService service = RunningService.Start())
            {
                service.Configure(service.Configuration());
                string first = service.Client.GetLastIncrement().ImageSetName;
                CdpImageConfiguration config = service.Client.GetCurrentImageConfiguration();
                // Moves the next baseline an hour into the past; the save is accepted because only
                // this value changes.
                config.NextBaselineTime = DateTime.Now.AddHours(-1);
                Assert.Equal(OperationResult.Success, service.Client.SaveCdpConfiguationImage(config).OperationResult);

                // When it starts again, the service finds the baseline overdue, rebaselines, and
                // is then Running.
                service.Restart();

                service.WaitForNewSet(first);
                Assert.Equal(CdpServiceState.Running, service.Client.GetStatus().CdpServiceState);
            }
        }
    }
}
