// These constants come from the native sbsimageapi.h, but may be useful to managed
// applications as well.

namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// Use these codes to determine the overall condition of the image set.
    /// </summary>
    /// <remarks>
    /// If we're higher than restore-only, we can't do this anyway, so it should not
    /// matter if we return -1 or Unable. Requires publishing the restore-only
    /// condition as well [CurrentSetIsRestoreOnly].
    /// </remarks>
    public static class ImageSetCondition
    {
        /// <summary>
        /// Every valid condition is SetIsOK plus an offset, so 0 can never be mistaken for a real
        /// condition.
        /// </summary>
        public const int InvalidCondition = 0x00;

        /// <summary>
        /// Base value for every condition. For example, SetIsReduced is 0x100 + 0x200 = 0x300.
        /// </summary>
        public const int SetIsOK = 0x100;

        /// <summary>
        /// Each later condition adds a further 0x200 step to SetIsOK. For example, SetIsRestoreOnly
        /// is 0x100 + 0x600 = 0x700.
        /// </summary>
        public const int SetIsReduced = (SetIsOK + 0x200);

        public const int SetIsUnavailable = (SetIsOK + 0x400);

        public const int SetIsRestoreOnly = (SetIsOK + 0x600);

        public const int SetIsUnusable = (SetIsOK + 0x800);

        public const int SetIsNotFound = (SetIsOK + 0xa00);

        /// <summary>
        /// The largest condition value, 0x100 + 0xc00 = 0xd00.
        /// </summary>
        public const int SetAndAppAreNotFound = (SetIsOK + 0xc00);
    };

    /// <summary>
    /// Reason the current condition occurred.
    /// </summary>
    public static class ImageSetEvent
    {
        /// <summary>
        /// Event codes step by 0x2000, so they do not overlap the condition values, which are 0xd00
        /// or below.
        /// </summary>
        public const int InvalidEvent = 0x0000;
        public const int EventNormal = 0x2000;
        public const int EventLostVolume = 0x4000;
        public const int EventDBDismounted = 0x6000;
        public const int EventMissedMount = 0x8000;
        public const int EventMissedRestore = 0xa000;
        public const int EventImageUIDMissing = 0xc000;
        /// <summary>
        /// EventUnknown is the last code, 0xE000.
        /// </summary>
        public const int EventUnknown = 0xE000;
    };

}
