namespace AlveTro.models
{
    public class SendMailStatus
    {
        public bool Success { get; set; } = false;

        /// <summary>
        /// Defaults to NO_EMAILS, so a fresh status means no recipients. Failure codes are negative
        /// and success is zero.
        /// </summary>
        public REASON Reason { get; set; } = REASON.NO_EMAILS;

        public enum REASON
        {
            AUTOMATION_ERROR = -1,
            NO_EMAILS = -2,
            SUCCESS = 0
        }

    }
}
