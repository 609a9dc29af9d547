// Stand-in for the native OPC HDA COM server object (COpcHdaServer) of the out-of-process HDA server
// that the proxy (005) belongs to; the server and the COM runtime are a host that is not rebuilt.
// One object stands for one server instance: it receives what COpcCallbacks hands it and passes it
// on to the client connected to that instance, as the native object calls its client's data
// callback and shutdown sinks.
using System;
using System.Runtime.InteropServices;
using Galsanor.Core;
using Galsanor.Meters;

/// <summary>
/// The client connected to one server instance: its data callback and shutdown sinks.
/// </summary>
public interface IOpcHdaClient
{
    void OnReadComplete(int transactionID, int status, HistoricalSeries[] itemValues, int[] errors);
    void OnDataChange(int transactionID, int status, HistoricalSeries[] itemValues, int[] errors);
    void OnReadAttributeComplete(int transactionID, int status, int clientHandle, OpcHdaAttribute[] attributes, int[] errors);
    void ShutdownRequest(string reason);
}

/// <summary>
/// Kept in unmanaged memory like the native object (COpcCallbacks holds a pointer to it); the
/// client is reached through a GCHandle.
/// </summary>
public unsafe struct COpcHdaServer
{
    private IntPtr client;

    public static COpcHdaServer* Create(IOpcHdaClient client)
    {
        COpcHdaServer* server = (COpcHdaServer*)Marshal.AllocHGlobal(sizeof(COpcHdaServer));
        server->client = GCHandle.ToIntPtr(GCHandle.Alloc(client));
        return server;
    }

    public static void Destroy(COpcHdaServer* server)
    {
        GCHandle.FromIntPtr(server->client).Free();
        Marshal.FreeHGlobal((IntPtr)server);
    }

    private IOpcHdaClient Client
    {
        get { return (IOpcHdaClient)GCHandle.FromIntPtr(client).Target; }
    }

    public bool OnReadComplete(int transactionID, int status, HistoricalSeries[] itemValues, int[] errors)
    {
        Client.OnReadComplete(transactionID, status, itemValues, errors);
        return true;
    }

    public bool OnDataChange(int transactionID, int status, HistoricalSeries[] itemValues, int[] errors)
    {
        Client.OnDataChange(transactionID, status, itemValues, errors);
        return true;
    }

    public bool OnReadAttributeComplete(int transactionID, int status, int clientHandle, OpcHdaAttribute[] attributes, int[] errors)
    {
        Client.OnReadAttributeComplete(transactionID, status, clientHandle, attributes, errors);
        return true;
    }

    public void ShutdownRequest(string reason)
    {
        Client.ShutdownRequest(reason);
    }
}
