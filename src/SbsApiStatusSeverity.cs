using System;

namespace TalviVel.Cdp.Service
{
	/// <summary>
	/// This status is used by all APIs exposed through the SBS_Api Dll.
	/// 
	/// Facility Code: SEVERITY_CODES
	/// Constant Prefix: SEVERITY_CODES_/SBS_SEVERITY_
	/// 
	/// Order: Severity
	/// </summary>
	public static class SbsApiStatusSeverity
	{
		/// <summary>
		/// Success display name.
		/// </summary>
		private const string SUCCESS = "Success";
		/// <summary>
		/// Information display name.
		/// </summary>
		private const string INFORMATION = "Informational";
		/// <summary>
		/// Warning display name.
		/// </summary>
		private const string WARNING = "Warning";
		/// <summary>
		/// Error display name.
		/// </summary>
		private const string ERROR = "Error";

		/// <summary>
		/// Success on complete operation.
		/// </summary>
		[DisplayName(@"Success")]
		public const UInt32 Success = 0x00000000;
		/// <summary>
		/// Informational.
		/// </summary>
		[DisplayName(@"Informational")]
		public const UInt32 Informational = 0x40000000;
		/// <summary>
		/// Warning.
		/// </summary>
		[DisplayName(@"Warning")]
		public const UInt32 Warning = 0x80000000;
		/// <summary>
		/// Error.
		/// </summary>
		[DisplayName(@"Error")]
		public const UInt32 Error = 0xC0000000;

		/// <summary>
		/// Determines whether the specified status is successful.
		/// </summary>
		/// <param name="status">The status.</param>
		/// <returns>
		/// 	<c>true</c> if the specified status is successful; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsSuccessful(UInt32 status)
		{
			// The mask keeps the top byte, which holds the severity bits and part of the facility.
			// Any non-zero bits in that byte besides the severity make every Is* check fail.
			return ((status & 0xff000000) == SbsApiStatusSeverity.Success) ? true : false;
		}

		/// <summary>
		/// Determines whether the specified status is informational.
		/// </summary>
		/// <param name="status">The status.</param>
		/// <returns>
		/// 	<c>true</c> if the specified status is informational; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsInformational(UInt32 status)
		{
			return ((status & 0xff000000) == SbsApiStatusSeverity.Informational) ? true : false;
		}

		/// <summary>
		/// Determines whether the specified status is warning.
		/// </summary>
		/// <param name="status">The status.</param>
		/// <returns>
		/// 	<c>true</c> if the specified status is warning; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsWarning(UInt32 status)
		{
			return ((status & 0xff000000) == SbsApiStatusSeverity.Warning) ? true : false;
		}

		/// <summary>
		/// Determines whether the specified status is error.
		/// </summary>
		/// <param name="status">The status.</param>
		/// <returns>
		/// 	<c>true</c> if the specified status is error; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsError(UInt32 status)
		{
			// Example: INVALID_PARAMETER is 0xC0770004. Masking gives 0xC0000000, which equals
			// Error.
			return ((status & 0xff000000) == SbsApiStatusSeverity.Error) ? true : false;
		}

		/// <summary>
		/// Gets the name of the display for Status.
		/// </summary>
		/// <param name="status">The status.</param>
		/// <returns></returns>
		public static string GetDisplayName(UInt32 status)
		{
			string fieldName = string.Empty;

			// The checks are mutually exclusive because each compares the same masked byte against
			// a different constant, so the order of this chain does not change the result.
			if (SbsApiStatusSeverity.IsSuccessful(status))
			{
				fieldName = SbsApiStatusSeverity.SUCCESS;
			}
			else if (SbsApiStatusSeverity.IsInformational(status))
			{
				fieldName = SbsApiStatusSeverity.INFORMATION;
			}
			else if (SbsApiStatusSeverity.IsWarning(status))
			{
				fieldName = SbsApiStatusSeverity.WARNING;
			}
			else if (SbsApiStatusSeverity.IsError(status))
			{
				fieldName = SbsApiStatusSeverity.ERROR;
			}

			// A status whose top byte matches no severity value falls through every branch, and an
			// empty string is returned.
			if (string.IsNullOrEmpty(fieldName))
			{
				return string.Empty;
			}

			// The private name constants must match the public severity field names exactly, since
			// the lookup is done by field name.
			return DisplayNameAttribute.GetDisplayName(fieldName, typeof(SbsApiStatusSeverity));
		}
	}
}
