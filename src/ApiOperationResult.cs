/*
 * Holds the numeric status code and message that an API call returned, along with a resolution
 * action that callers can set. Success is judged by passing the code to
 * SbsApiStatusSeverity.IsSuccessful. Cancellation means the code exactly equals
 * SbsApiStatus.OPERATION_CANCELED. The code and message come from the constructor, and only code
 * in the same assembly can change them afterwards.
 */
namespace TalviVel.Cdp.Service
{
    public class ApiOperationResult
    {
        #region Members
        /// <summary>
        /// Starts as an empty string rather than null, so a reader gets an empty string until an
        /// action is assigned.
        /// </summary>
        string m_resolutionAction = string.Empty;
        #endregion

        #region Public Proertes
        public string ResolutionAction
        {
            get { return m_resolutionAction; }
            set { m_resolutionAction = value; }
        }
        #endregion

        #region Public Fields
        uint m_statusValue;
        public uint StatusValue
        {
            get { return m_statusValue; }
            internal set { m_statusValue = value; }
        }

        string m_statusMessage;
        public string StatusMessage
        {
            get { return m_statusMessage; }
            internal set { m_statusMessage = value; }
        }

        public bool IsSuccess
        {
            get
            {
                return TalviVel.Cdp.Service.SbsApiStatusSeverity.IsSuccessful(m_statusValue);
            }
        }

        public bool WasCancelled
        {
            get
            {
                // Only this one status code counts as cancelled; other failure codes leave this
                // false.
                if (m_statusValue == SbsApiStatus.OPERATION_CANCELED)
                    return true;

                return false;
            }
        }
        #endregion

        #region Constructor
        public ApiOperationResult(uint status, string message)
        {
            m_statusValue = status;
            m_statusMessage = message;
        }
        #endregion
    }
}
