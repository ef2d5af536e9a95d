// Stand-in for the outside AsyncHelper library (Asynchronizer, AsynchronizerResult), which no
// package registry serves: runs a delegate on another thread, then the callback, then signals.
using System;
using System.Threading;

namespace AsyncHelper
{
	public class Asynchronizer
	{
		private AsyncCallback m_acbCallback;
		private object m_objState;

		public Asynchronizer(AsyncCallback vacbCallback, object vobjState)
		{
			m_acbCallback = vacbCallback;
			m_objState = vobjState;
		}

		// The callback runs only when the delegate returned normally; an exception from either
		// is kept in the result for the caller waiting on AsyncWaitHandle.
		public IAsyncResult BeginInvoke(Delegate vdlgMethod, object[] varrobjArgs)
		{
			AsynchronizerResult		objResult = new AsynchronizerResult(this, m_objState);
			Thread					thrWorker = new Thread(delegate()
			{
				try
				{
					objResult.m_objReturned = vdlgMethod.DynamicInvoke(varrobjArgs);
					objResult.m_blnCompleted = true;
					if (m_acbCallback != null)	m_acbCallback(objResult);
				}
				catch (Exception excError)
				{
					objResult.m_excReturned = (excError is System.Reflection.TargetInvocationException && excError.InnerException != null) ? excError.InnerException : excError;
				}
				finally
				{
					objResult.m_blnCompleted = true;
					objResult.m_mreDone.Set();
				}
			});
			thrWorker.IsBackground = true;
			thrWorker.Start();
			return objResult;
		}

		public object EndInvoke(IAsyncResult varResult)
		{
			AsynchronizerResult		objResult = (AsynchronizerResult) varResult;
			if (!objResult.m_blnCompleted)	objResult.m_mreDone.WaitOne();
			if (objResult.m_excReturned != null)	throw objResult.m_excReturned;
			return objResult.m_objReturned;
		}
	}

	public class AsynchronizerResult : IAsyncResult
	{
		private Asynchronizer m_asySynchronizeInvoke;
		private object m_objState;
		internal ManualResetEvent m_mreDone = new ManualResetEvent(false);
		internal volatile bool m_blnCompleted = false;
		internal object m_objReturned = null;
		internal Exception m_excReturned = null;

		internal AsynchronizerResult(Asynchronizer vasySynchronizeInvoke, object vobjState)
		{
			m_asySynchronizeInvoke = vasySynchronizeInvoke;
			m_objState = vobjState;
		}

		public object AsyncState { get { return m_objState; } }
		public WaitHandle AsyncWaitHandle { get { return m_mreDone; } }
		public bool CompletedSynchronously { get { return false; } }
		public bool IsCompleted { get { return m_blnCompleted; } }
		public bool MethodReturnedException { get { return m_excReturned != null; } }
		public Exception ReturnedException { get { return m_excReturned; } }
		public Asynchronizer SynchronizeInvoke { get { return m_asySynchronizeInvoke; } }
	}
}
