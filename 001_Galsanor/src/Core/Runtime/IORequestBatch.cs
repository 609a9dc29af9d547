/*
 * Tracks a fixed array of I/O requests as one batch, linking each request back to it and counting
 * completions under a shared lock. A manual-reset event is set once every request has completed or
 * the batch is cancelled, which releases waiters and raises OnComplete. Progress is forwarded to
 * an optional callback tagged with the client instance and transaction IDs. Result folds the
 * per-request codes into one code for the batch.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;


namespace Galsanor.Core.Runtime
{
    public class IORequestBatch : System.Collections.IEnumerable, IDisposable
    {
        public readonly Object lockObject = new Object();
        public readonly int ID = -1;
        /// <summary>
        /// Starts unsignalled and is only ever set, never reset, so Completed and Wait stay
        /// satisfied once the batch is done or cancelled.
        /// </summary>
        protected System.Threading.ManualResetEvent mEvent = new System.Threading.ManualResetEvent(false);
        protected IORequest[] requests;
        /// <summary>
        /// Counts completion notifications and is only changed while lockObject is held.
        /// </summary>
        protected int doneCount = 0;
        public readonly int cltInstanceID = -1;
        public readonly int transactionID = -1;
        private IOBatchProgressDelegate progressHandler;

        private static Object idGeneratorLock = new Object();
        private static int idGenerator = 0;
        /// <summary>
        /// The lock keeps concurrently built batches from getting the same ID; the first ID handed
        /// out is 1.
        /// </summary>
        protected static int getNextID()
        {
            lock (idGeneratorLock)
            {
                return ++idGenerator;
            }
        }
        protected bool cancelled = false;
        public IORequestBatch(IORequest[] requests, int cltInstanceID = -1, int cltTransactionID = -1, IOBatchProgressDelegate onProgress = null)
        {
            this.requests = requests;
            this.ID = getNextID();
            this.cltInstanceID = cltInstanceID;
            this.transactionID = cltTransactionID;
            this.progressHandler = onProgress;

            // Requests that are already complete are counted right away, so a batch built only
            // from finished requests sets its event before the constructor returns; OnComplete has
            // no subscribers yet at that point.
            foreach (IORequest rq in requests)
            {
                rq.Batch = this;
                if (rq.Completed)
                {
                    OnRequestComplete(rq);
                    reportProgress(rq, 100);
                }
                else
                {
                    // Pending requests are reported at 0 so the callback sees every request once
                    // up front.
                    reportProgress(rq, 0);
                }
            }
        }

        public void reportProgress(IORequest rq, double progress)
        {
            if (this.progressHandler != null)
                this.progressHandler(this.cltInstanceID, this.transactionID, rq, progress);
        }

        public IORequest this[int index]
        {
            get { return this.requests[index]; }
        }

        public int Count
        {
            get { return this.requests.Length; }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.requests.GetEnumerator();
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.mEvent.Close();
                this.mEvent = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public System.Threading.WaitHandle WaitHandle
        {
            get { return this.mEvent; }
        }

        // returns E_ABORT if the batch was cancelled
        // returns 0 if all of the requests represented by this batch have result 0
        // returns the common result (or E_FAIL) if none of the requests has result 0
        // returns 1 otherwise
        public int Result
        {
            get
            {
                if (this.cancelled)
                    return HRESULTS.E_ABORT;

                // Example traces: results {5,5} give common code 5; {5,7} reset first_fail to null
                // and give E_FAIL; {0,5} clear all_finished and give 1.
                bool all_ok = true;
                bool all_finished = true;
                int? first_fail = null;
                for (int i = 0; i < this.requests.Length; i++)
                {
                    int this_result = this.requests[i].Result;
                    if (this_result == 0)
                    {
                        all_finished = false;
                        first_fail = null;
                    }
                    else
                    {
                        all_ok = false;

                        // Only the first request seeds the common code, so if the first result is
                        // 0 no common code can be found.
                        if (i == 0)
                            first_fail = this_result;
                        else if (first_fail != this_result)
                            first_fail = null;
                    }
                }

                if (all_ok)
                    return 0;
                if (all_finished)
                {
                    if (first_fail != null) //if we were able to find a common error, return that
                        return (int)first_fail;
                    return HRESULTS.E_FAIL; //if not, return default
                }
                return 1;
            }
        }

        public void Wait()
        {
            // An empty batch never gets a completion call and so never sets the event; skipping
            // the wait keeps this call from blocking forever.
            if (this.Count > 0)
                this.mEvent.WaitOne();
        }

        //would be nice to be able to declare a returning eventhandler here like event int func();
        //but this requires additional interfaces, and we want consistency
        public event EventHandler OnComplete;

        public virtual void OnRequestComplete(IORequest sender)
        {
            lock (this.lockObject) //increment doneCount needs to be locked so one thread doesn't get overwritten by another
            {
                this.doneCount++;
                // Uses >= rather than == so that extra notifications past the array length still
                // signal instead of being missed.
                if (this.doneCount >= this.requests.Length)
                {
                    if (this.OnComplete != null)
                        this.OnComplete(this, null);
                    this.mEvent.Set();
                }
            }
        }

        public bool Completed
        {
            // A zero timeout tests the event without blocking.
            get { return this.mEvent.WaitOne(0); }
        }

        public bool Cancelled
        {
            get { return cancelled; }
        }

        //Cancels ownership and marks the event as completed
        public virtual void Cancel()
        {
            lock(this.lockObject)
            {
                cancelled = true;
                //ensure all requests are removed from any owners
                foreach(IORequest rq in this.requests)
                {
                    // Detaching each request from its owner list happens under lockObject, so it
                    // cannot interleave with OnRequestComplete counting on another thread.
                    if (rq.OwnerList != null)
                        rq.OwnerList.Remove(rq);
                }
                if(this.OnComplete != null)
                    this.OnComplete(this, null);
                this.mEvent.Set();
            }
        }
    }
}
