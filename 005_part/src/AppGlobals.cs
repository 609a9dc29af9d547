/*
 * Process-wide static slots for the HDA server, callback sink and keepalive timer.
 */
using Galsanor.Core;

public class AppGlobals
{
    public static IHdaServer HdaServer;
    public static CallbackSinkHDA cbSink;
    public static System.Threading.Timer wcfKeepaliveTimer;
}
