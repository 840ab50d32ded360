using System;

namespace TalviVel.Cdp.Service
{
	/// <summary>
	/// This status is used by all APIs exposed through the SBS_Api Dll.
	///
	/// Facility Code: SBS_Api
	/// Constant Prefix: SBS_
	///
	/// Order: Document order
	/// </summary>
	public static class SbsApiStatus
	{
		#region FACILITY_SBS

		/// <summary>
		/// Sbs NTSTATUS values
		/// </summary>
		private const UInt32 FACILITY_SBS = 7798784;

		/// <summary>
		/// Standard prefix to N
		/// </summary>
		private const UInt32 NTSTATUS = 4294901760;

		/// <summary>
		/// Operation was successful
		/// </summary>
		[DisplayName(@"Operation was successful")]
		public const UInt32 SUCCESS = SbsApiStatusSeverity.Success | FACILITY_SBS | 0x0000;

		/// <summary>
		/// A duplicate name was specifed
		/// </summary>
		[DisplayName(@"A duplicate name was specifed")]
		public const UInt32 DUPLICATED_NAME = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0002;

		/// <summary>
		/// The supplied buffer was too small
		/// </summary>
		[DisplayName(@"The supplied buffer was too small")]
		public const UInt32 BUFFER_TOO_SMALL = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0003;

		/// <summary>
		/// An invalid parameter was specified
		/// </summary>
		[DisplayName(@"An invalid parameter was specified")]
		public const UInt32 INVALID_PARAMETER = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0004;

		/// <summary>
		/// Insufficient resources to complete the operation
		/// </summary>
		[DisplayName(@"Insufficient resources to complete the operation")]
		public const UInt32 INSUFFICIENT_RESOURCES = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0005;

		/// <summary>
		/// Volume or device was not mounted
		/// </summary>
		[DisplayName(@"Volume or device was not mounted")]
		public const UInt32 NOT_MOUNTED = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0006;

		/// <summary>
		/// Object does not exist
		/// </summary>
		[DisplayName(@"Object does not exist")]
		public const UInt32 DOES_NOT_EXIST = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0007;

		/// <summary>
		/// No modification data was available
		/// </summary>
		[DisplayName(@"No modification data was available")]
		public const UInt32 NO_MODS_DATA_AVAILABLE = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0008;

		/// <summary>
		/// No process found
		/// </summary>
		[DisplayName(@"No process found")]
		public const UInt32 NO_PROCESS_FOUND = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0009;

		/// <summary>
		/// There is more data available
		/// </summary>
		[DisplayName(@"There is more data available")]
		public const UInt32 MORE_DATA = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x000A;

		/// <summary>
		/// No drives enabled
		/// </summary>
		[DisplayName(@"No drives enabled")]
		public const UInt32 NO_DRIVES_ENABLED = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x000B;

		/// <summary>
		/// Frequency was not set
		/// </summary>
		[DisplayName(@"Frequency was not set")]
		public const UInt32 FREQ_NOT_SET = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x000C;

		/// <summary>
		/// Contains invalid chararacter(s)
		/// </summary>
		[DisplayName(@"Contains invalid chararacter(s)")]
		public const UInt32 InvalidCharacter = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x000D;

		/// <summary>
		/// Some images are still mounted
		/// </summary>
		[DisplayName(@"Some images are still mounted")]
		public const UInt32 ObjectsMounted = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x000E;

		/// <summary>
		/// Object not mounted
		/// </summary>
		[DisplayName(@"Object not mounted")]
		public const UInt32 ObjectsNotMounted = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x000F;

		/// <summary>
		/// Too many Applications registered
		/// </summary>
		[DisplayName(@"Too many Applications registered")]
		public const UInt32 TooManyApps = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0010;

		/// <summary>
		/// Too many sets are enabled
		/// </summary>
		[DisplayName(@"Too many sets are enabled")]
		public const UInt32 TOO_MANY_SETS_ENABLED = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0011;

		/// <summary>
		/// Set is disabled
		/// </summary>
		[DisplayName(@"Set is disabled")]
		public const UInt32 SET_DISABLED = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0012;

		/// <summary>
		/// Unspecified Win32 error.
		/// </summary>
		[DisplayName(@"Unspecified Win32 error.")]
		public const UInt32 GET_LAST_ERROR = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0013;

		/// <summary>
		/// Can't find journal file
		/// </summary>
		[DisplayName(@"Can't find journal file")]
		public const UInt32 CANT_FIND_JOURNAL = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0014;

		/// <summary>
		/// Unexpected sync state
		/// </summary>
		[DisplayName(@"Unexpected sync state")]
		public const UInt32 UNEXPECTED_SYNC_STATE = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0015;

		/// <summary>
		/// Operation cancelled
		/// </summary>
		[DisplayName(@"Operation cancelled")]
		public const UInt32 OPERATION_CANCELED = SbsApiStatusSeverity.Warning | FACILITY_SBS | 0x0016;

		/// <summary>
		/// Not enough space in pool
		/// </summary>
		[DisplayName(@"Not enough space in pool")]
		public const UInt32 NOT_ENOUGH_SPACE_IN_POOL = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0017;

		/// <summary>
		/// Bad database
		/// </summary>
		[DisplayName(@"Bad database")]
		public const UInt32 BAD_DATABASE = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0018;

		/// <summary>
		/// Unsupported OFM Version
		/// </summary>
		[DisplayName(@"Unsupported OFM Version")]
		public const UInt32 OLD_OFM_VERSION = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x0019;

		/// <summary>
		/// Missed mount detected
		/// </summary>
		[DisplayName(@"Missed mount detected")]
		public const UInt32 MISSED_MOUNT_DETECTED = SbsApiStatusSeverity.Error | FACILITY_SBS | 0x001A;

		#endregion

		#region FACILITY_SBS_TREE

		/// <summary>
		/// Item not found in tree
		/// </summary>
		[DisplayName(@"Item not found in tree")]
		public const UInt32 NOT_IN_TREE = SbsApiStatusSeverity.Informational | FACILITY_SBS | 0x1000;

		/// <summary>
		/// Node is not in tree
		/// </summary>
		[DisplayName(@"Node is not in tree")]
		public const UInt32 NODE_UNAVAILABLE = SbsApiStatusSeverity.Informational | FACILITY_SBS | 0x1001;
		#endregion

		/// <summary>
		/// API is not yet implemented
		/// </summary>
		[DisplayName(@"API is not yet implemented")]
		public const UInt32 NOT_IMPLEMENTED = SbsApiStatusSeverity.Error | FACILITY_SBS | 0xF000;

		/// <summary>
		/// Operation failed for an unknown reason
		/// </summary>
		[DisplayName(@"Operation failed for an unknown reason")]
		public const UInt32 FAILURE = SbsApiStatusSeverity.Error | FACILITY_SBS | 0xFFFF;

		#region FACILITY_NTFS

		/// <summary>
		/// Disk Full
		/// This is based upon an existing NTSTATUS and not a SBS specific status.
		/// </summary>
		[DisplayName(@"Disk is full")]
		public const UInt32 DISK_FULL = 0xC000007F;

		#endregion

		/// <summary>
		/// Gets the name of the display for status.
		/// </summary>
		/// <param name="status">The status.</param>
		/// <returns></returns>
		public static string GetDisplayName(UInt32 status)
		{
			string fieldName = string.Empty;

			// Each case maps a code back to its own field name because DisplayNameAttribute looks
			// the text up by field name. A new status constant needs a case here, or its display
			// name comes back empty.
			switch (status)
			{
				// Cases must stay distinct: two constants with equal values would fail to compile
				// as duplicate case labels. So every code needs its own low word within the
				// facility.
				case SUCCESS:
					fieldName = "SUCCESS";
					break;

				case DUPLICATED_NAME:
					fieldName = "DUPLICATED_NAME";
					break;

				case BUFFER_TOO_SMALL:
					fieldName = "BUFFER_TOO_SMALL";
					break;

				case INVALID_PARAMETER:
					fieldName = "INVALID_PARAMETER";
					break;

				case INSUFFICIENT_RESOURCES:
					fieldName = "INSUFFICIENT_RESOURCES";
					break;

				case NOT_MOUNTED:
					fieldName = "NOT_MOUNTED";
					break;

				case DOES_NOT_EXIST:
					fieldName = "DOES_NOT_EXIST";
					break;

				case NO_MODS_DATA_AVAILABLE:
					fieldName = "NO_MODS_DATA_AVAILABLE";
					break;

				case NO_PROCESS_FOUND:
					fieldName = "NO_PROCESS_FOUND";
					break;

				case MORE_DATA:
					fieldName = "MORE_DATA";
					break;

				case NO_DRIVES_ENABLED:
					fieldName = "NO_DRIVES_ENABLED";
					break;

				case FREQ_NOT_SET:
					fieldName = "FREQ_NOT_SET";
					break;

				case InvalidCharacter:
					fieldName = "InvalidCharacter";
					break;

				case ObjectsMounted:
					fieldName = "ObjectsMounted";
					break;

				case ObjectsNotMounted:
					fieldName = "ObjectsNotMounted";
					break;

				case TooManyApps:
					fieldName = "TooManyApps";
					break;

				case TOO_MANY_SETS_ENABLED:
					fieldName = "TOO_MANY_SETS_ENABLED";
					break;

				case SET_DISABLED:
					fieldName = "SET_DISABLED";
					break;

				case GET_LAST_ERROR:
					fieldName = "GET_LAST_ERROR";
					break;

				case CANT_FIND_JOURNAL:
					fieldName = "CANT_FIND_JOURNAL";
					break;

				case UNEXPECTED_SYNC_STATE:
					fieldName = "UNEXPECTED_SYNC_STATE";
					break;

				// OPERATION_CANCELED carries Warning severity, unlike its Error neighbours, so
				// IsError is false for it while IsWarning is true.
				case SbsApiStatus.OPERATION_CANCELED:
					fieldName = "OPERATION_CANCELED";
					break;

				case NOT_ENOUGH_SPACE_IN_POOL:
					fieldName = "NOT_ENOUGH_SPACE_IN_POOL";
					break;

				case OLD_OFM_VERSION:
					fieldName = "OLD_OFM_VERSION";
					break;

				case MISSED_MOUNT_DETECTED:
					fieldName = "MISSED_MOUNT_DETECTED";
					break;

				case BAD_DATABASE:
					fieldName = "BAD_DATABASE";
					break;

				// The tree codes use Informational severity with low words from 0x1000 upward,
				// keeping them apart from the general codes that start at 0x0000.
				case NOT_IN_TREE:
					fieldName = "NOT_IN_TREE";
					break;

				case NODE_UNAVAILABLE:
					fieldName = "NODE_UNAVAILABLE";
					break;

				case NOT_IMPLEMENTED:
					fieldName = "NOT_IMPLEMENTED";
					break;

				case FAILURE:
					fieldName = "FAILURE";
					break;

				// DISK_FULL is a plain NTSTATUS value outside FACILITY_SBS, so the facility bits
				// of a status cannot be relied on to mean the code came from this API.
				case DISK_FULL:
					fieldName = "DISK_FULL";
					break;

				// Unknown codes leave the field name empty, and GetDisplayNameFromField then
				// returns an empty string without any reflection lookup.
				default:
					fieldName = string.Empty;
					break;
			}

			// The string returned is the DisplayName text on the matching field, not the field
			// name itself.
			return GetDisplayNameFromField(fieldName);
		}

		/// <summary>
		/// Gets the display name from field.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <returns></returns>
		private static string GetDisplayNameFromField(string fieldName)
		{
			string name = string.Empty;

			// Guards the attribute lookup so that unmapped codes cost nothing and never reach the
			// lookup with an empty name.
			if (!string.IsNullOrEmpty(fieldName))
			{
				name = DisplayNameAttribute.GetDisplayName(fieldName, typeof(SbsApiStatus));
			}

			return name;
		}
	}
}
