using System;
using System.Runtime.InteropServices;
using Galsanor.Core;
using Galsanor.Meters;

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
        // Where there is no COM runtime at all (no ole32, as under Mono) there is no apartment to enter.
        try
        {
            CoInitialize(IntPtr.Zero);
        }
        catch (DllNotFoundException)
        {
        }
    }

    public bool OnReadComplete(int transactionID, int status, HistoricalSeries[] itemValues, int[] errors)
    {
        return owner->OnReadComplete(transactionID, status, itemValues, errors);
    }

    public bool OnReadAttributeComplete(int transactionID, int status, int hndClient, OpcHdaAttribute[] attributeValues, int[] errors)
    {
        return owner->OnReadAttributeComplete(transactionID, status, hndClient, attributeValues, errors);
    }

    public bool OnDataChange(int transactionID, int status, HistoricalSeries[] itemValues, int[] errors)
    {
        return owner->OnDataChange(transactionID, status, itemValues, errors);
    }

    public void ShutdownRequest(string reason)
    {
        owner->ShutdownRequest(reason);
    }

    [DllImport("ole32.dll")]
    private static extern int CoInitialize(IntPtr pvReserved);
}
