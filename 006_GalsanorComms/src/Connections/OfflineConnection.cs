using System;

namespace Galsanor.Comms.Connections
{
    /// <summary>
    /// Виртуальное соединение шины в офлайновом режиме: линии нет, переданное отбрасывается,
    /// ответа нет никогда. Шина в этом режиме соединение не открывает.
    /// </summary>
    public class OfflineConnection : Connection
    {
        /// <param name="bus">шина-владелец (Galsanor.Core.Runtime.Bus); линии у нее нет</param>
        public OfflineConnection(object bus)
            : base(0, "offline")
        {
        }

        /// <summary> ресурсов не занимает, ни с кем не конфликтует </summary>
        protected override bool isConflictingWith(Connection target)
        {
            return false;
        }

        protected override void InternalOpen(out string connectionDetails)
        {
            connectionDetails = "offline";
        }

        protected override void InternalClose()
        {
        }

        protected override int InternalRead(byte[] buf, int start, int maxLength)
        {
            throw new TimeoutException();
        }

        protected override void InternalWrite(byte[] buf, int start, int count)
        {
        }

        protected override void InternalPurgeComms(PurgeFlags what)
        {
        }
    }
}
