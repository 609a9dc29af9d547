using System;

namespace Galsanor.Comms
{
    /// <summary>
    /// Ошибка связи: тяжесть говорит потоку шины, что делать, причина - что случилось.
    /// </summary>
    public class ECommException : Exception
    {
        public ExcSeverity Severity { get; private set; }
        public CommError Reason { get; private set; }

        public ECommException(ExcSeverity severity, CommError reason)
            : this(severity, reason, string.Format("ошибка связи: {0}", reason))
        {
        }

        public ECommException(ExcSeverity severity, CommError reason, string message)
            : base(message)
        {
            Severity = severity;
            Reason = reason;
        }
    }
}
