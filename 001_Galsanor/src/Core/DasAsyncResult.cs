/*
 * Presents a supplied state object, wait handle and synchronous-completion flag as an
 * IAsyncResult, and reports completion by checking the handle without blocking.
 */
using System;
using System.Threading;

namespace Galsanor.Core
{
	public class DasAsyncResult : IAsyncResult
	{
		// Fields
		private object state;
		private WaitHandle waitHandle;
		private bool cmplSync;

		// Constructor
		public DasAsyncResult(object AsyncState, WaitHandle WaitHandle, bool CompletedSynchronously)
		{
			this.state = AsyncState;
			this.waitHandle = WaitHandle;
			this.cmplSync = CompletedSynchronously;
		}

		// Implementation of IAsyncResult
		public object AsyncState
		{
			get { return state; }
		}
		public WaitHandle AsyncWaitHandle
		{
			get { return waitHandle; }
		}
		public bool CompletedSynchronously
		{
			get { return cmplSync; }
		}
		public bool IsCompleted
		{
			// A zero timeout returns at once, so this is true only after something else has
			// signaled the handle.
			get { return waitHandle.WaitOne(0); }
		}
	}
}
