using System;
using System.Runtime.InteropServices;

public unsafe partial class COpcCallbacks
{
    private COpcHdaServer* owner;
    /// <summary>
    /// Constructor COpcCallbacks
    /// </summary>
    public COpcCallbacks(COpcHdaServer* Owner)
    {
        owner = Owner;
    }
    public void CoInitForThread()
    {
        // The result of CoInitialize is ignored, so a failure on this thread goes unreported.
        CoInitialize(IntPtr.Zero);
    }

    [DllImport("ole32.dll")]
    private static extern int CoInitialize(IntPtr pvReserved);
}
