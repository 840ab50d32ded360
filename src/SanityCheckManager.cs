/*
 * Checks that increments can proceed: the configuration exists and is configured, the current
 * image set is usable, and every protected drive letter is among the machine's logical drives.
 * PassedSanityCheck reloads the configuration and runs the three checks in that order with
 * short-circuit evaluation, so later checks are skipped once one fails and only the first failure
 * is reported. Each failing check reports a CdpCondition with a message. The first and third
 * checks log any exception and return false, while the image-set check reports, logs and rethrows,
 * so PassedSanityCheck itself can throw.
 */
using System;
using System.IO;

namespace TalviVel.Cdp.Service
{
	internal class SanityCheckManager : IPerformSanityChecks
	{
		#region Private member variables
		private IImageManagerApi m_ImageManagerApi;
		private CdpImageConfiguration m_imageConfig;
		#endregion
		
		
		#region Constructor
			internal SanityCheckManager( IImageManagerApi imageManagerApi )
			{
				m_ImageManagerApi = imageManagerApi;
				m_imageConfig = CdpImageConfiguration.Load();
			}
		#endregion
		
		
		#region Public methods
		#region IPerformSanityChecks Members
			public event EventHandler<CdpConditionEventArgs> SanityCheckFailed;


			public event EventHandler<CdpConditionEventArgs> SanityCheckPassed;


			public bool PassedSanityCheck()
			{
				m_imageConfig = CdpImageConfiguration.Load();
				bool result = ( ImageConfigExist() && IsValidImageConfiguration() && AreAllImageDrivesActiveWorking() );
				return result;
			} // bool PassedSanityCheck ()
		#endregion
		#endregion
		
				
		#region Private methods
			private bool ImageConfigExist()
			{
				bool result = false;
				
				try
				{
					// The result is computed before reporting; a null configuration reports
					// MissingConfiguration, and a loaded but unconfigured one reports
					// InvalidConfiguration.
					result = ( ( m_imageConfig != null ) && ( m_imageConfig.IsConfigured ) );	
					if ( m_imageConfig == null )
					{
						Helpers.ReportCdpCondition( CdpCondition.MissingConfiguration, "CDP Configuration cannot be found" );
					}
					else if ( m_imageConfig.IsConfigured == false )
					{
						Helpers.ReportCdpCondition( CdpCondition.InvalidConfiguration, "CDP Configuration is invalid" );
					}
				} // try
				catch ( Exception ex )
				{
					LoggerHelper.LogException( new Exception( "ImageConfigExist failed", ex ) );
				}				
				
				return result;
			} // ImageConfigExist ()


			private bool IsValidImageConfiguration()
			{
				bool result = false;

				try
				{
					//
					// Image Manager Api does the setup in its constructor
					//
					ImageSet currentImageSet = BackupImageSets.Instance.CurrentImageSet;
					
					string errorMessage = string.Empty;
					// The checks run in this order and only the first failing one sets the
					// message, so a missing pool is not reported while the set is disabled.
					if ( currentImageSet == null )
					{
						errorMessage = "Backup ImageSets are not initialized";
					}
					else if ( currentImageSet.Exists == false )
					{
						errorMessage = "The current image set has not been created";
					}
					else if ( currentImageSet.Enabled == false )
					{
						errorMessage = "The current image set is disabled";
					}
					else if ( currentImageSet.PoolExists == false )
					{
						errorMessage = "The current image set's pool does not exist";
					}
					else if ( currentImageSet.ProtectedDrivesAvailable == false )
					{
						errorMessage = "One or more protected drives are not available";
					}

					if ( string.IsNullOrEmpty( errorMessage ) )
					{
						result = true;
					}
					else
					{
						Helpers.ReportCdpCondition( CdpCondition.InvalidConfiguration, errorMessage );
					}
				} // try
				catch ( Exception ex )
				{
					LoggerHelper.LogException( new Exception( "IsValidImageConfiguration failed", ex ) );
					Helpers.ReportCdpCondition( CdpCondition.InvalidConfiguration, string.Format( "Error occurred while performaing SanityCheck: {0}", ex.Message ) );
					throw ex;
				}
	
				return result;
			} // IsValidImageConfiguration ()


			private bool AreAllImageDrivesActiveWorking()
			{
				bool result = false;

				try
				{
					// Loads the configuration again, replacing the copy PassedSanityCheck loaded
					// just before.
					m_imageConfig = CdpImageConfiguration.Load();

					string [] drives = Directory.GetLogicalDrives();
					bool isNotMissing = true;
					string missingDrives = string.Empty;

					foreach ( ImageDrive imageDrive in m_imageConfig.ProtectedDrives )
					{
						bool found = false;
						for ( int driveCount = 0; driveCount < drives.Length; driveCount++ )
						{
							// Only the first character, the drive letter, is compared and case is
							// ignored, so "d:\" matches "D:\". An empty Drive string makes
							// Substring throw, which the catch below turns into false.
							if ( string.Compare( imageDrive.Drive.Substring( 0, 1 ), drives[driveCount].Substring( 0, 1 ), true ) == 0 )
							{
								found = true;
								break;
							} // if ()
						} // for ()

						if ( found == false )
						{
							// Missing drives are appended with no separator, so "E:" and "F:"
							// become "E:F:" in the message.
							missingDrives += imageDrive.Drive;
						} // if ()
						// Once false it stays false, so this equals isNotMissing && found; with no
						// protected drives the result stays true.
						isNotMissing = ( isNotMissing == false ) ? false : found;
					} // foreach ()

					if ( isNotMissing == false)
					{
						Helpers.ReportCdpCondition( CdpCondition.InvalidConfiguration, string.Format( "Protected Drive(s) {0} are missing", missingDrives ) );
					} // if ()

					result = isNotMissing;
				} // try
				catch ( Exception ex )
				{
					LoggerHelper.LogException( new Exception( "AreAllImageDrivesActiveWorking failed", ex ) );
				}				

				return result;
			} // AreAllImageDrivesActiveWorking ()
		#endregion
	} // class SanityCheckManager
} // TalviVelCdp.Service
