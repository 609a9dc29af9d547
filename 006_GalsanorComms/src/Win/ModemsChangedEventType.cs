/*
 * Names the three kinds of modem-list change: added, removed, enabled changed.
 */
namespace Galsanor.Comms.Win
{
	public enum ModemsChangedEventType
	{
		ModemAdded = 0,
		ModemRemoved = 1,
		EnabledChanged = 2,
	}
}
