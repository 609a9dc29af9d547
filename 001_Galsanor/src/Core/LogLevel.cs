/*
 * Numeric severity levels, ordered from Debug up to Error.
 */
namespace Galsanor.Core
{
    public enum LogLevel { Debug=0x01, Info=0x02, Warn=0x03, Error=0x04 }
}
