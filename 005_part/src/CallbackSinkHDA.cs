/*
 * Routes toolkit callbacks to the COpcCallbacks object registered for each server instance id.
 * Each data callback looks up its instance under sinkLock, makes sure the calling thread has gone
 * through CoInitForThread once, and then forwards the call. An instance id must be registered
 * before callbacks for it arrive. A shutdown callback notifies every registered instance and then
 * ends the process.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Galsanor.Core;
using Galsanor.Meters;

public class CallbackSinkHDA : IHdaToolkitCallbacks
{
    /// <summary>
    /// Used as a set of managed thread ids that have already been through CoInitForThread. The key
    /// and value are the same id, and entries are never removed.
    /// </summary>
    private Dictionary<int, int> coInitThreads;
    private Dictionary<int, COpcCallbacks> mServerCallbacks;
    private  object sinkLock = new object();

    private void CheckCoInit(COpcCallbacks ServerCallbacks)
    {
        // Monitor is reentrant, so cbShutdownHDA can call this while it already holds sinkLock.
        System.Threading.Monitor.Enter(sinkLock);
        try
        {
                int currentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                // Only the first callback on a given thread calls CoInitForThread. The id is
                // recorded only after that call returns without throwing.
                if (!coInitThreads.ContainsKey(currentThreadId))
                {
                    ServerCallbacks.CoInitForThread();
                    coInitThreads.Add(currentThreadId, currentThreadId);
                }
        }
        finally
        {
            System.Threading.Monitor.Exit(sinkLock);
        }
    }

    /// <summary>
    /// The lookup runs under sinkLock, as registration changes do; an id that was never
    /// registered or was already removed throws KeyNotFoundException.
    /// </summary>
    private COpcCallbacks callbacksOf(int InstanceID)
    {
        lock (sinkLock) { return mServerCallbacks[InstanceID]; }
    }

    public CallbackSinkHDA() 
    {
        coInitThreads = new Dictionary<int, int>();
        mServerCallbacks = new Dictionary<int, COpcCallbacks>();
    }

    public void RegisterHdaInstance(int InstanceID, COpcCallbacks Callbacks)
    {
        System.Threading.Monitor.Enter(sinkLock);
        try
        {
            // Dictionary.Add throws ArgumentException if this id is already registered.
            mServerCallbacks.Add(InstanceID, Callbacks);
        }
        finally
        {
            System.Threading.Monitor.Exit(sinkLock);
        }
    }

    public void UnregisterHdaInstance(int InstanceID)
    {
        System.Threading.Monitor.Enter(sinkLock);
        try
        {
            // Removing an id that is not present is a no-op.
            mServerCallbacks.Remove(InstanceID);
        }
        finally
        {
            System.Threading.Monitor.Exit(sinkLock);
        }
    }

    #region IHdaToolkitCallbacks Members

    /// <summary>
    /// Marshals the bool result as a single byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool cbReadComplete(int ServerInstanceID, int transactionID, int status, HistoricalSeries[] itemValues, int[] errors)
    {
        COpcCallbacks Callbacks = callbacksOf(ServerInstanceID);
        CheckCoInit(Callbacks);
        // The forwarded call runs without holding sinkLock.
        return Callbacks.OnReadComplete(transactionID, status, itemValues, errors);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool cbReadAttributeComplete(int ServerInstanceID, int transactionID, int status, int hndClient, OpcHdaAttribute[] AttributeValues, int[] errors)
    {
        COpcCallbacks Callbacks = callbacksOf(ServerInstanceID);
        CheckCoInit(Callbacks);
        return Callbacks.OnReadAttributeComplete(transactionID, status, hndClient, AttributeValues, errors);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool cbDataChange(int ServerInstanceID, int transactionID, int status, HistoricalSeries[] itemValues, int[] errors)
    {
        COpcCallbacks Callbacks = callbacksOf(ServerInstanceID);
        CheckCoInit(Callbacks);
        return Callbacks.OnDataChange(transactionID, status, itemValues, errors);
    }

    public virtual void cbShutdownHDA(string reason)
    {
        System.Threading.Monitor.Enter(sinkLock);
        try
        {
            // Holding sinkLock blocks Register and Unregister, so the dictionary cannot change
            // during this enumeration.
            foreach (KeyValuePair<int, COpcCallbacks> lKvp in mServerCallbacks)
            {
                try
                {
                    CheckCoInit(lKvp.Value);
                    lKvp.Value.ShutdownRequest(reason);
                }
                catch(Exception )
                {
                    
                }
            }
        }
        finally
        {
            System.Threading.Monitor.Exit(sinkLock);
        }
        // Runs after the lock is released, even when no instance is registered.
        Environment.Exit(-1);
    }

    public virtual int cbPong()
    {
        // Always returns 0 and has no other effect.
        return 0;
    }

    #endregion
}
