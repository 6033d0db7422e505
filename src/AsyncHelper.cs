using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;

namespace ZENLELIO.MTB.MicControl
{
	/* Special attribute definitions */
	
	// COM Interop attributes	
	[ComVisible(false)]
	public class AsyncHelper
	{
		/// <summary>
		/// Passed as async state to the completion callback; FinishEvent is null for queued events,
		/// and ClientID names the queue that delivered the event, if any.
		/// </summary>
		private class EndInvokeInformation 
		{
			public Delegate D;
			public ManualResetEvent FinishEvent;
			public string ClientID;

			public EndInvokeInformation (Delegate d, ManualResetEvent finishEvent)
			{
				D = d;
				FinishEvent = finishEvent;
			}
		}

		/// <summary>
		/// The target must implement IMTBEventSink or the cast throws to the caller. An empty
		/// ClientID shares one common queue; targetID tells apart sink instances within one client.
		/// </summary>
		private static string GetTargetClientID (Delegate toInvoke, out int targetID)
		{
			string targetClientID = String.Empty;
			try
			{
				targetClientID = ((Api.IMTBEventSink) toInvoke.Target).ClientID;
			}
			catch (Exception exc)
			{
				throw exc;
			}

			if (targetClientID == String.Empty)
				// set ID for client independent
				// tasks to the arbitrary ID
				targetClientID = "ArbitraryTargetClientID";

			targetID = toInvoke.Target.GetHashCode ();
			return targetClientID;
		}

		/// <summary>
		/// Runs the delegate on a pool thread; its completion signals the target client's queue,
		/// letting that queue deliver its next event.
		/// </summary>
		public static void FireAndForgetRaw (Delegate toInvoke, params object[] args)
		{
			try
			{
				EndInvokeInformation endInfo = new EndInvokeInformation(toInvoke, null);
				DynamicInvokeShimProc dynInvoker = new DynamicInvokeShimProc (DynamicInvokeShim);
				dynInvoker.BeginInvoke (toInvoke, args, new AsyncCallback (DynamicInvokeDone), endInfo);	
			}
			catch (Exception)
			{
				/* Ignore the exception since we are not waiting for this event.
				 Reason is, that the event was fired from a different thread then this, and therefore we cannot 
				 handle this error here anyway. At this point it would be best just to air on the side of caution. */ 
			}
		}

		/// <summary>
		/// As FireAndForgetRaw, but the completion signals the queue of clientID without asking
		/// the sink again, which may be unreachable by then.
		/// </summary>
		private static void FireQueued (string clientID, Delegate toInvoke, object[] args)
		{
			try
			{
				EndInvokeInformation endInfo = new EndInvokeInformation(toInvoke, null);
				endInfo.ClientID = clientID;
				DynamicInvokeShimProc dynInvoker = new DynamicInvokeShimProc (DynamicInvokeShim);
				dynInvoker.BeginInvoke (toInvoke, args, new AsyncCallback (DynamicInvokeDone), endInfo);
			}
			catch (Exception exc)
			{
				Trace.WriteLine ("FireQueued failed: " + exc.Message);
			}
		}

		/// <summary>
		/// Queues the event on the target client's own thread. A pending event with the same method
		/// and sink is replaced, so only the latest arguments are delivered.
		/// </summary>
		public static void FireAndForget (string uniqueName, Delegate toInvoke, params object[] args)
		{
			// check if toInvoke is remote object and set name
			if (MTBMonitor.Instance.IsEnabled && System.Runtime.Remoting.RemotingServices.IsTransparentProxy (toInvoke.Target))
			{
				// get MarshalByRef of sink
				System.Runtime.Remoting.ObjRef obj = System.Runtime.Remoting.RemotingServices.GetObjRefForProxy (
					(MarshalByRefObject) toInvoke.Target);

				// map URI to event sink name for monitoring
				MTBMonitor.Instance.MTBNamesFromURI[obj.URI] = uniqueName;
			}
			
			// get target client
			int targetID;
			string targetClientID = GetTargetClientID (toInvoke, out targetID);

			// get method name
			string idName = toInvoke.Method.Name;

			// Grab mutex for global queue collection
			lock (ClientEventQueues.SyncRoot)
			{
				// does current target exist?
				if (!ClientEventQueues.ContainsKey (targetClientID))
					// create new queue for this target
					ClientEventQueues.Add (targetClientID, new QueuedEvents(targetClientID));

				// insert event handler in queue
				// NOTE: the key of this collection is build from the delegate name AND the hascode of the
				// event sink (to 'have a chance' to attach the same delegate for instances of an event sink by
				// two different instances of a client
				((QueuedEvents) ClientEventQueues[targetClientID]).Add (idName + targetID, new DelegateDescription(toInvoke, args));
			}
		}

		/// <summary>
		/// Bypasses the client queues. finishEvent must be non-null; it is set only after the call
		/// has ended.
		/// </summary>
		public static void FireAcknowledge (Delegate toInvoke, ManualResetEvent finishEvent, params object[] args)
		{
			try
			{
				EndInvokeInformation endInfo = new EndInvokeInformation(toInvoke, finishEvent);
				DynamicInvokeShimProc dynInvoker = new DynamicInvokeShimProc (DynamicInvokeShim);
				dynInvoker.BeginInvoke (toInvoke, args, new AsyncCallback (DynamicInvokeDoneAcknowledge), endInfo);	
			}
			catch (Exception exc)
			{
				/* Ignore the exception since we are not waiting for this event.
				 Reason is, that the event was fired from a different thread then this, and therefore we cannot 
				 handle this error here anyway. At this point it would be best just to air on the side of caution. */ 
				Trace.WriteLine ("FireAcknowledge failed: " + exc.Message);
			}
		}

		private delegate void DynamicInvokeShimProc (Delegate d, object[] args); 

		/// <summary>
		/// Handler exceptions are traced here, so EndInvoke does not rethrow them and the
		/// completion callback still signals.
		/// </summary>
		private static void DynamicInvokeShim (Delegate d, object[] args)
		{
			try
			{
				d.DynamicInvoke (args);
			}
			catch (Exception exc)
			{
				Trace.WriteLine ("DynamicInvokeShim failed: " + exc.Message);
			}
		}

		private static void DynamicInvokeDone (IAsyncResult ar)
		{
			try
			{
				System.Runtime.Remoting.Messaging.AsyncResult asyncObj =  (System.Runtime.Remoting.Messaging.AsyncResult) ar;
				DynamicInvokeShimProc invoker  = (DynamicInvokeShimProc) asyncObj.AsyncDelegate;
				// EndInvoke pairs the BeginInvoke before the wait handle is closed.
				invoker.EndInvoke(ar);

				// inform eventQueue about even completion
				ar.AsyncWaitHandle.Close();
				// If the client was removed meanwhile, the completion is simply dropped.
				lock (ClientEventQueues.SyncRoot)
				{
					EndInvokeInformation e = (EndInvokeInformation) ar.AsyncState;
					int targetID;
					string toInvokeClientID = e.ClientID != null ? e.ClientID : GetTargetClientID (e.D, out targetID);
					if (ClientEventQueues.ContainsKey (toInvokeClientID))
						((QueuedEvents) ClientEventQueues[toInvokeClientID]).EventCompleted ();

				}
			}
			catch (Exception exc)
			{
				Trace.WriteLine ("DynamicInvokeDone failed: " + exc.Message);
			}
		}

		private static void DynamicInvokeDoneAcknowledge (IAsyncResult ar)
		{
			try
			{
				EndInvokeInformation e = (EndInvokeInformation) ar.AsyncState;
				System.Runtime.Remoting.Messaging.AsyncResult asyncObj =  (System.Runtime.Remoting.Messaging.AsyncResult) ar;
				DynamicInvokeShimProc invoker  = (DynamicInvokeShimProc) asyncObj.AsyncDelegate;
				invoker.EndInvoke(ar);
				ar.AsyncWaitHandle.Close();

				e.FinishEvent.Set ();
			}
			catch (Exception exc)
			{
				Trace.WriteLine ("DynamicInvokeDoneAcknowledge failed: " + exc.Message);
			}
		}

		private class DelegateDescription
		{
			public Delegate d;
			public object[] args;

			public DelegateDescription (Delegate d, object[] args)
			{
				this.d = d;
				this.args = args;
			}
		}
		/* Since .NET is not able to cancel an asynchronous call we need to extend the 
		 * asynchronous delegation mechanism
		 * The asynchronous invocation list has for any logical event target (Windows Forms Control)
		 * a queue that queues any further events until the invocation list for one call from the server
		 * has been handled.
		 * There is one thread for each client that lives until the client deregisters
		 * from the server.
		 * DynamicInvoke resp. FireAndForgetRaw are still able to invoke a delegate synchronously.
		 * FireAndForget resp. FireAcknowledgeGet are used asynchronously.
		 *                              
		 * 'MTBEventSinkSelectorClient'
		 * ||
		 * ----------------------------------------------------------
		 * |['HEEQuickBarClient'
		 * |--------------------
		 * |'MTBEventSinkCameraClient
		 * |
		 * ||['HEECamControlClient'
		 * |||-------------------
		 * |||['MTBEventSourceModule':'CameraOldClient']
		 * ||
		 * |---------------------------------------------------------
		 *    |['HEENavigatorControlClient'
		 *    |----------------------------
		 *    |['MTBEventSourceModule':'LUT']
		 *    ||
		 *    ||------------------------------------------------------
		 *       |['HEEStatusControlClient'
		 *       |------------------------
		 *       |['MTBEventSourceModule':'Stage']
		 *       |['MTBEventSourceModule':'FilterWheels']
		 *       |
		 *       |['MTBEventSourceModule':'ObjectivesInterface']
		 *       | ['MTBEventSourceObjective':'ObjectiveChanger']
		 *       |  ['MTBEventSinkIntern':'ObjectiveChanger']
		 *       |---------------------------------------------------
		 *                 |['HEEShutterButtonsClient'
		 *                 |-------------------------
		 *                 |['MTBEventSourceModule':'ShutterButtons']
		 *                 |--------------------
		 *                     ['MTBEventSourceModule':'CondenserInterface']
		 *
		 * There are two types of events-async-calls:
		 * 1. Events of type _delegate_.Invoke that return void.
		 *		This type is FireAndForget called and doesn't need any result.
		 * 2. All other events that return a value or operates on reference parameters are considered acknowledgding
		 *		This type of invokes are FireAcknowledged.
		 * */
		private class QueuedEvents : Hashtable
		{
			private Queue m_QueuedKeysUnSync = null;
			private Queue m_QueuedKeys = null;
			private Thread m_DoEventThread = null;
			private ManualResetEvent m_EventAvailableEvent = null;
			private ManualResetEvent m_EventCompletedEvent = null;
			private string m_TargetClientID;
			public QueuedEvents(string targetID) : base()
			{
				m_TargetClientID = targetID;
				m_QueuedKeysUnSync = new Queue ();
				m_QueuedKeys = Queue.Synchronized (m_QueuedKeysUnSync);
				m_EventAvailableEvent = new ManualResetEvent (false);
				m_EventCompletedEvent = new ManualResetEvent (false);

				m_DoEventThread = new Thread (new ThreadStart(DoEvents));
				m_DoEventThread.Name = "Event thread for target " + targetID;
				m_DoEventThread.IsBackground = true;
				m_DoEventThread.Start ();
			}

			~QueuedEvents()
			{
				Dispose (false);
			}

			/// <summary>
			/// One background thread per client delivers events strictly one at a time. A handler
			/// that never returns stalls only this client's later events.
			/// </summary>
			public void DoEvents()
			{
				while (true)
				{
					// wait for some events
					m_EventAvailableEvent.WaitOne ();
					// Events queued while the inner loop runs are still picked up, because it
					// rechecks Count before each dequeue.
					m_EventAvailableEvent.Reset ();

					// Process as many events as there are on the queue
					while (m_QueuedKeys.Count > 0)
					{
						// get first element : a delagete description
						DelegateDescription elem = Dequeue ();
						if (elem != null)
							// shim-wrapped delegate invoke
							AsyncHelper.FireQueued (m_TargetClientID, elem.d, elem.args);

						// release thread execution to completely 
						// process invocation -> desperate!
						Thread.Sleep (0);

						// wait until the event has been completed
						m_EventCompletedEvent.WaitOne ();
						m_EventCompletedEvent.Reset ();
					}
				}
			}

			/// <summary>
			/// Setting an existing key removes its earlier queue slot, so the event moves to the
			/// back. For example, A,B then A again gives B,A.
			/// </summary>
			public override object this[object key]
			{
				get { return base[key]; }
				set 	
				{ 
					// test if queue already contains an
					// entry with the same key 
					lock (this)
					{
						if (this.ContainsKey(key))
						{
							// remove all queued entries with
							// that key
							int nElements = m_QueuedKeys.Count;
							object current;
							for (int i=0; i<nElements; i++)
							{
								current = m_QueuedKeys.Dequeue ();
								// Keys are always strings built as method name plus target hash.
								if ((string)current != (string)key)
									m_QueuedKeys.Enqueue (current);
							}
						}
					
						base[key] = value; 
						m_QueuedKeys.Enqueue (key);
						m_EventAvailableEvent.Set ();
					}
				}
			}

			public override void Add(object key, object value)
			{
				this[key] = value; 
			}

			/// <summary>
			/// Removes the key from both the queue and the table under the setter's lock, keeping
			/// the two in step.
			/// </summary>
			private DelegateDescription Dequeue()
			{
				lock (this)
				{
					object key = m_QueuedKeys.Dequeue ();
					DelegateDescription ret = (DelegateDescription) base[key];
					this.Remove (key);
					return ret;
				}
			}

			public void EventCompleted()
			{
				m_EventCompletedEvent.Set ();
			}

			protected virtual void Dispose (bool disposing)
			{
				if (!m_Disposed)
				{
					m_DoEventThread.Abort();
					// Waits at most 5 s for the aborted thread.
					m_DoEventThread.Join (5000);
					m_EventAvailableEvent.Close ();
					m_EventCompletedEvent.Close ();
				}
				m_Disposed = true;
			}

			public void Dispose()
			{
				Dispose (true);
				GC.SuppressFinalize(this);
			}

			private bool m_Disposed = false;
		}

		/// <summary>
		/// Keyed by client ID; every access locks SyncRoot.
		/// </summary>
		static private Hashtable ClientEventQueues = new Hashtable ();

		/// <summary>
		/// Stops the client's queue thread; a later FireAndForget for the same client creates a
		/// fresh queue and thread.
		/// </summary>
		public static void DisposeClient (string clientID)
		{
			lock (ClientEventQueues.SyncRoot)
			{
				QueuedEvents queue = (QueuedEvents) ClientEventQueues[clientID];
				ClientEventQueues.Remove (clientID);
				if (queue != null)
					queue.Dispose ();
			}
		}

		/// <summary>
		/// Only writes trace output; null arguments are tolerated.
		/// </summary>
		public static void TraceEventException (Exception exc, Delegate badEvent)
		{
			string s = null;
			if (badEvent != null && badEvent.Method != null)
				s = badEvent.Method.ToString();
			else
				s = "(unknown function)";
			
			Trace.Write ("Exception while calling '" + s);
			Trace.WriteLine ("'. Event sink removed from invocation list.");
			if (exc != null)
				Trace.WriteLine ("Exception message: " + exc.Message);
		}
	}
}
