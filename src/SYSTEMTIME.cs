using System;

namespace TalviVel.Cdp.Service
{
	/// <summary>
	/// This structure is used to get the time of day from the operating system.
	/// The time is expressed in UTC format. This information should be converted
	/// to local time before it is returned to client.
	/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/sysinfo/base/systemtime_str.asp
	/// </summary>
	public struct SYSTEMTIME
	{
		public ushort wYear;
		public ushort wMonth;
		public ushort wDayOfWeek;
		public ushort wDay;
		public ushort wHour;
		public ushort wMinute;
		public ushort wSecond;
		public ushort wMilliseconds;

		/// <summary>
		/// Creates SystemTime structure using UTC time.
		/// </summary>
		/// <param name="time">The time.</param>
		public void FromDateTime(DateTime time)
		{
			// Casting to ushort is lossless for every field, because DateTime components fit in 16
			// bits. The kind of the given DateTime is ignored, so pass a UTC value for ToDateTime
			// to round-trip it.
			wYear = (ushort)time.Year;
			wMonth = (ushort)time.Month;
			// The DayOfWeek enum runs from Sunday = 0 to Saturday = 6.
			wDayOfWeek = (ushort)time.DayOfWeek;
			wDay = (ushort)time.Day;
			wHour = (ushort)time.Hour;
			wMinute = (ushort)time.Minute;
			wSecond = (ushort)time.Second;
			wMilliseconds = (ushort)time.Millisecond;
		}

		/// <summary>
		/// Called when we get the system time from remote system.
		/// We receive time in UTC format
		/// </summary>
		/// <returns></returns>
		public DateTime ToDateTime()
		{
			// wDayOfWeek is not used here. Fields out of range, including an all-zero struct, make
			// the DateTime constructor throw ArgumentOutOfRangeException, so check IsEmpty before
			// calling.
			return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds, DateTimeKind.Utc).ToLocalTime();
		}

		/// <summary>
		/// Converts SYSTEMTIME to DateTime in Local time
		/// </summary>
		/// <param name="time">The time.</param>
		/// <returns></returns>
		public static DateTime ToDateTime(SYSTEMTIME time)
		{
			return time.ToDateTime();
		}

		/// <summary>
		/// True only when all eight fields are zero, which is the state of a default-initialised
		/// struct.
		/// </summary>
		public bool IsEmpty()
		{
			return (wYear == 0 &&
				 wMonth == 0 &&
				 wDayOfWeek == 0 &&
				 wDay == 0 &&
				 wHour == 0 &&
				 wMinute == 0 &&
				 wSecond == 0 &&
				 wMilliseconds == 0);
		}
	}
}
