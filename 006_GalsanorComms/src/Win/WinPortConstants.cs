/*
 * Holds the numeric flags and codes passed to the kernel32 calls in WinPort.
 */
namespace Galsanor.Comms.Win
{
    /// <summary>
    /// Bits for PurgeComm, combined in WinPort.PurgeComms.
    /// </summary>
    internal class dwCommPurge
    {
        public const uint PURGE_RXABORT  = 0x0002;
        public const uint PURGE_RXCLEAR  = 0x0008;
        public const uint PURGE_TXABORT  = 0x0001;
        public const uint PURGE_TXCLEAR  = 0x0004;
    }

    internal class FormatMessageFlags
    {
        public const int FORMAT_MESSAGE_FROM_SYSTEM = 0x1000;
        public const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x200;
        public const int FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x2000;
    }

    internal class LastError
    {
        public const int ERROR_INVALID_HANDLE = 6;
    }

    internal class CreateFileConstants
    {
        /// <summary>
        /// 0x80000000 is above int.MaxValue, so unchecked keeps its bit pattern as a negative int
        /// that ORs with GENERIC_WRITE into one access mask.
        /// </summary>
        public const int GENERIC_READ = unchecked((int)0x80000000);
        public const int GENERIC_WRITE = 0x40000000;
        public const int OPEN_EXISTING = 3;
    }
}
