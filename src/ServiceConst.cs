/*
 * Holds the names and paths shared across the service: the application name, the image-set naming
 * strings, the event log source and log, and the XML files for configuration, status, performance
 * and notifications. The file paths are static readonly fields rather than constants because each
 * is built at run time from the machine's common application data folder.
 */
using System;

namespace TalviVel.Cdp.Service
{
	/// <summary>
	/// Summary description for ServiceConst.
	/// </summary>
	internal static class ServiceConst
	{
		internal const string APPLICATION_NAME = "CDP_SCHEMA_1-V1.1";
		internal const string CDP_IMAGE_CURRENT = "Image_Current";
		internal const string CDP_IMAGE_PREVIOUS = "Image_Previous";
		/// <summary>
		/// The prefix is the shared start of the current and previous image names above.
		/// </summary>
		internal const string CDP_IMAGE_PREFIX = "Image_";
		internal const string EVENT_SOURCE = "CdpClientService";
		internal const string LOG_NAME = "Application";
		
		/// <summary>
		/// Path.Combine joins the common application data folder with the same TalviVel\CDP
		/// subfolder for all six files, so the previous configuration, status and notification
		/// files sit beside the main configuration.
		/// </summary>
		internal static readonly string CONFIG_FILE_NAME = System.IO.Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.CommonApplicationData ), @"TalviVel\CDP\CdpImageConfigurations.xml" );
		internal static readonly string PREVIOUS_CONFIG_FILE_NAME = System.IO.Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.CommonApplicationData ), @"TalviVel\CDP\CdpImageConfigurations.Previous.xml" );
		internal static readonly string STATUS_FILE_NAME = System.IO.Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.CommonApplicationData ), @"TalviVel\CDP\CdpServiceStatus.xml" );
		internal static readonly string PERFORMANCE_FILE_NAME = System.IO.Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.CommonApplicationData ), @"TalviVel\CDP\PerformanceConfiguration.xml" );
		internal static readonly string NOTIFICATION_FILE_NAME = System.IO.Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.CommonApplicationData ), @"TalviVel\CDP\NotificationConfiguration.xml" );
		internal static readonly string DEFAULT_NOTIFICATION_FILE_NAME = System.IO.Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.CommonApplicationData ), @"TalviVel\CDP\DefaultNotificationConfiguration.xml" );

	}
} // TalviVel.Cdp.Service
