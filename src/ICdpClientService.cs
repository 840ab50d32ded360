using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace TalviVel.Cdp.Service
{
	/// <summary>
	/// The numeric values travel with the contract, so changing them breaks clients that compare
	/// against the old numbers. Steps of 100 leave room for levels in between.
	/// </summary>
	[DataContract]
	public enum DiskAccessPriorityLevel
	{
		[EnumMember]
		High = 100,
		[EnumMember]
		Medium = 200,
		[EnumMember]
		Low = 300,
		[EnumMember]
		Lowest = 400
	}

    /// <summary>
    /// WCF Service Contract for TalviVel.Cdp.Cdpclientservice.
    /// </summary>
	[ServiceKnownType(typeof(DiskAccessPriorityLevel))]
	[ServiceContract(Namespace = "http://www.talvivel.com/Cdp/CdpClientService/2008/2")]
    public interface ICdpClientService
    {
        /// <summary>
        /// Returns the version number of the service.
        /// </summary>
        /// <returns>A name in the format Major.Minor[.Build[.Revision]]</returns>
        [OperationContract]
        string CdpVersion();


        /// <summary>
        /// Returns the service status summary and service conditions
        /// - CDP Service
        /// - Image Manager Service
        /// </summary>
        [OperationContract]
        CdpServiceStatus GetStatus();

        /// <summary>
        /// Returns the image configuration
        /// </summary>
        [OperationContract]
        CdpImageConfiguration GetCurrentImageConfiguration();

        /// <summary>
        /// returns the previous image configuration
        /// </summary>
        [OperationContract]
        CdpImageConfiguration GetPreviousImageConfiguration();

        /// <summary>
        /// Creates the CDP configuration image and starts the CDP service.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        [OperationContract]
        OperationStatus CreateCdpConfiguationImage(CdpImageConfiguration configuration);


        /// <summary>
        /// Saves the specified CDP configuration and updates the CDP Service with
        /// a new current configuration.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        [OperationContract]
        OperationStatus SaveCdpConfiguationImage(CdpImageConfiguration configuration);

        /// <summary>
        /// Deletes the current CDP configuration image and attempts to stop the 
        /// CDP service.
        /// </summary>
        [OperationContract]
        OperationStatus DeleteCurrentCdpConfigurationImage();

        /// <summary>
        /// Creates an increment on demand.
        /// </summary>
        /// <returns>Result of the increment generation.</returns>
        [OperationContract]
        OperationResult CreateIncrement();

        /// <summary>
        /// List increments for current configuration.
        /// </summary>
        /// <returns>List of increments.</returns>
        [OperationContract]
        List<InterationInfo> ListIncrements();

        /// <summary>
        /// Returns the image sets known to the service, one entry per set.
        /// </summary>
        [OperationContract]
        List<ImageSet> ListImageSets();

        /// <summary>
        /// List increments by page.
        /// </summary>
        /// <returns>List of increments.</returns>
        /// <param name="itemsPerPage"></param>
        /// <param name="page"></param>
        [OperationContract]
        IterationInfoPage ListIncrementsByPage(int itemsPerPage, int page);

        /// <summary>
        /// List increments by page starting at a specifed IterationInfo.
        /// </summary>
        /// <returns>List of increments.</returns>
        /// <param name="itemsPerPage"></param>
        /// <param name="info"></param>
        [OperationContract]
        IterationInfoPage ListIncrementsByPageAndInterationInfo(int itemsPerPage, InterationInfo info);

        /// <summary>
        /// Get Last Increment
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        InterationInfo GetLastIncrement();
        
        /// <summary>
        /// Mounts the drive.
        /// </summary>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="imageNumber">The image number.</param>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <remarks>
        /// Source and target examples are as follows.
        /// Source could be C:block0000002f,C:block0000004f.
        /// Target could be C:18.01.2009.17.55.58c.
        /// </remarks>
        /// <returns>Result of the mount.</returns>
        [OperationContract]
        OperationResult MountDrive(string imageSetName, int imageNumber, string source, string target);

        /// <summary>
        /// Unmounts the drive.
        /// </summary>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="imageNumber">The image number.</param>
        /// <returns></returns>
        [OperationContract]
        OperationResult UnMountDrive(string imageSetName, int imageNumber);

        /// <summary>
        /// Lists the mounted drives.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        List<InterationInfo> ListMountedDrives();

        /// <summary>
        /// Performs a restore of the image to the desired state.
        /// </summary>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="imageNumber">The image number.</param>
        /// <param name="driveList">An array of key value pair.</param>
        /// <example>
        /// KeyValuePair.Key = "C:\"  ** This drive should be restored, overwrite C**
        /// KeyValuePair.Value = "C:\"
        /// 
        /// KeyValuePair.Key = "C:\increments\rescue_block_db"  ** Restore this image set DB **
        /// KeyValuePair.Value = "C:\"  ** Restore the Image set DB to this location **
        /// </example>
        /// <returns></returns>
        [OperationContract]
        OperationResult RestoreDrives(string imageSetName, int imageNumber, KeyValuePair<string, string>[] driveList);

        /// <summary>
        /// Starts the restore drive process.
        /// </summary>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="imageNumber">The image number.</param>
        /// <param name="key">The drive to restore.</param>
        /// <param name="value">The drive to restore to.</param>
        /// <returns></returns>
        [OperationContract]
        OperationResult RestoreDrive(string imageSetName, int imageNumber, string key, string value);

        /// <summary>
        /// Starts increment generation.
        /// </summary>
        /// <param name="delayedStart">Delays the count of NextIncrementFrqSeconds before occurring if true.</param>
        /// <returns></returns>
        /// <remarks>If IncrementGenerationMode.Auto then the Service coordinator will stop itself in case of failure.
        /// if IncrementGenerationMode.Manual then the Service coordinator will deal with its next run.</remarks>
        [OperationContract]
        OperationResult StartIncrementGeneration(bool delayedStart);

        /// <summary>
        /// Stops automatic increment generation.
        /// </summary>
        [OperationContract]
        bool StopIncrementGeneration();

            /// <summary>
        /// Suspend increment generation.
        /// </summary>
        [OperationContract]
        bool SuspendIncrementGeneration();

        /// <summary>
        /// Resume increment generation.
        /// </summary>
        [OperationContract]
        bool ResumeIncrementGeneration();

        /// <summary>
        /// Causes a re-baselining of the CDP configuration.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        OperationResult Rebaseline();

        /// <summary>
        /// Gets the Current notification configuration.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        NotificationConfiguration GetCurrentNotificationConfiguration();

        /// <summary>
        /// Gets the default notification configuration.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        NotificationConfiguration GetDefaultNotificationConfiguration();

        /// <summary>
        /// Saves and Creates the notification configuration.
        /// </summary>
        /// <param name="notificationConfiguration">The notification configuration.</param>
        [OperationContract]
        void CreateNotificationConfiguration(NotificationConfiguration notificationConfiguration);

        /// <summary>
        /// Lists the increment generation status.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        List<OperationStatus> GetIncrementGenerationStatus();

        /// <summary>
        /// Lists the restore status.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        List<OperationStatus> GetRestoreStatus();

        /// <summary>
        /// Cancels the operation.
        /// </summary>
        [OperationContract]
        void CancelOperation(OperationType opType);

        /// <summary>
        /// Get the default performance configuration
        /// </summary>
        [OperationContract]
        PerformanceConfiguration GetDefaultPerformanceConfiguration();

        /// <summary>
        /// Get the current performance configuration
        /// </summary>
        [OperationContract]
        PerformanceConfiguration GetCurrentPerformanceConfiguration();

        /// <summary>
        /// Create and save a performance configuration
        /// </summary>
        [OperationContract]
        void CreatePerformanceConfiguration(PerformanceConfiguration performanceConfiguration);

        /// <summary>
        /// Returns one page of status summary data. itemsPerPage and page work the same way as in
        /// ListIncrementsByPage.
        /// </summary>
        [OperationContract]
        StatusUpdateData GetCdpSeriviceStatusSummary(int itemsPerPage, int page);

        /// <summary>
        /// Returns the size of the given drive.
        /// </summary>
        /// <param name="drive">The volume letter, like 'C'.</param>
        [OperationContract]
        long GetDriveSize(string drive);
	}
}
