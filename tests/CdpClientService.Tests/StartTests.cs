/*
 * Starts the service through RunningService and checks what it reports before any configuration.
 * One test overwrites the XML file that holds the sbsimagemanager service's registry values,
 * setting Start to 4, and expects an Error status. The file's previous text is saved first and
 * written back in a finally block.
 */
using System.IO;
using TalviVel.Cdp.Service;
using Xunit;

namespace CdpClientService.Tests
{
    public class StartTests
    {
        const string SbsImageManagerKey = "/etc/mono/registry/LocalMachine/system/currentcontrolset/services/sbsimagemanager/values.xml";

        [Fact]
        public void StartedServiceAnswersVersionAndIsNotConfigured()
        {
            using (RunningService service = RunningService.Start())
            {
                Assert.Equal("CDP_SCHEMA_1-V1.1", service.Client.CdpVersion());
                // A freshly started service with nothing configured is expected to be Stopped with
                // a Warning status.
                CdpServiceStatus status = service.Client.GetStatus();
                Assert.Equal(CdpServiceState.Stopped, status.CdpServiceState);
                Assert.Equal(CdpServiceStatusType.Warning, status.CdpServiceStatusType);
            }
        }

        [Fact]
        public void StoppedImageManagerIsReported()
        {
            string saved = File.ReadAllText(SbsImageManagerKey);
            File.WriteAllText(SbsImageManagerKey, "<values><value name=\"Start\" type=\"int\">4</value></values>");
            try
            {
                using (RunningService service = RunningService.Start())
                {
                    CdpServiceStatus status = service.Client.GetStatus();
                    Assert.Equal(CdpServiceStatusType.Error, status.CdpServiceStatusType);
                    Assert.Equal("Image manager is not running", status.StatusMessage);
                }
            }
            finally
            {
                // Restoring in finally keeps the altered value from reaching later tests even when
                // an assertion fails.
                File.WriteAllText(SbsImageManagerKey, saved);
            }
        }
    }
}
