/*
 * Drives AsyncHelper's event delivery with Sink objects that record each call they get. Covers
 * queued FireAndForget delivery, recovery from failing handlers and departed clients,
 * DisposeClient, the unqueued FireAcknowledge and FireAndForgetRaw paths, monitor naming of a sink
 * in another AppDomain, and exception tracing. Tests hold a handler open by resetting its Gate,
 * then poll with Eventually, so their results depend on timing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using Xunit;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl.Tests
{
	/// <summary>
	/// A caller's event sink: records what it gets; On(1) waits at Gate while Gate is reset; after
	/// Leave its client is gone and ClientID throws.
	/// </summary>
	public class Sink : MarshalByRefObject, IMTBEventSink
	{
		string m_ClientID;
		bool m_Gone;
		public string ClientID
		{
			// After Leave this mimics a remote client that has disconnected, throwing whenever the
			// helper reads the id.
			get { if (m_Gone) throw new RemotingException ("client gone"); return m_ClientID; }
			set { m_ClientID = value; }
		}
		public ManualResetEvent Started = new ManualResetEvent (false);
		/// <summary>
		/// Gate starts set, so On(1) returns at once unless a test resets it. The 10 s wait bounds
		/// a test that never releases it.
		/// </summary>
		public ManualResetEvent Gate = new ManualResetEvent (true);
		List<int> m_Got = new List<int> ();

		public void On (int value)
		{
			// Handlers run on threads other than the asserting test's, so every access to the list
			// is locked.
			lock (m_Got) m_Got.Add (value);
			// Tells the test that the first call has reached the handler before it queues more
			// events behind it.
			Started.Set ();
			if (value == 1)
				Gate.WaitOne (10000);
		}

		public void Leave ()
		{
			m_Gone = true;
		}

		public void Throw ()
		{
			throw new InvalidOperationException ("handler failed");
		}

		public int[] Got ()
		{
			lock (m_Got) return m_Got.ToArray ();
		}
	}

	public class AsyncHelperTests
	{
		static Sink NewSink ()
		{
			return new Sink { ClientID = Guid.NewGuid ().ToString () };
		}

		/// <summary>
		/// Polls up to 500 × 10 ms (about 5 s) until count calls are recorded, then waits 50 ms
		/// more so any extra, unexpected call also shows up.
		/// </summary>
		static int[] Eventually (Sink sink, int count)
		{
			for (int i = 0; i < 500 && sink.Got ().Length < count; i++)
				Thread.Sleep (10);
			Thread.Sleep (50);
			return sink.Got ();
		}

		[Fact]
		public void FireAndForgetQueuesPerClientAndKeepsTheLatestPendingEvent ()
		{
			Sink a = NewSink (), b = NewSink ();
			// a's first event blocks at Gate. Events 2 and 3 arrive while it is busy, and the test
			// expects only the latest pending one, 3, to follow.
			a.Gate.Reset ();
			AsyncHelper.FireAndForget ("a", new Action<int> (a.On), 1);
			Assert.True (a.Started.WaitOne (5000));
			AsyncHelper.FireAndForget ("a", new Action<int> (a.On), 2);
			AsyncHelper.FireAndForget ("a", new Action<int> (a.On), 3);

			// b's event must arrive while a's queue is still blocked, so one client's stall does
			// not hold up another.
			AsyncHelper.FireAndForget ("b", new Action<int> (b.On), 9);
			Assert.Equal (new[] { 9 }, Eventually (b, 1));
			Assert.Equal (new[] { 1 }, a.Got ());

			a.Gate.Set ();
			Assert.Equal (new[] { 1, 3 }, Eventually (a, 2));
		}

		[Fact]
		public void ThrowingHandlerDoesNotStallItsQueue ()
		{
			Sink s = NewSink ();
			// The exception thrown inside the first queued call must not stop the next event on
			// the same queue.
			AsyncHelper.FireAndForget ("s", new Action (s.Throw));
			AsyncHelper.FireAndForget ("s", new Action<int> (s.On), 5);
			Assert.Equal (new[] { 5 }, Eventually (s, 1));

			// Both sinks share ClientID "". After leaving.Leave runs, leaving's ClientID throws,
			// yet shared must still get its event.
			Sink leaving = new Sink { ClientID = "" }, shared = new Sink { ClientID = "" };
			AsyncHelper.FireAndForget ("l", new Action (leaving.Leave));
			AsyncHelper.FireAndForget ("s", new Action<int> (shared.On), 8);
			Assert.Equal (new[] { 8 }, Eventually (shared, 1));
		}

		[Fact]
		public void DisposedClientGetsAFreshQueue ()
		{
			// next reuses stalled's ClientID. After DisposeClient, next's event must be delivered
			// even though stalled's handler is still blocked.
			Sink stalled = NewSink (), next = new Sink { ClientID = stalled.ClientID };
			stalled.Gate.Reset ();
			AsyncHelper.FireAndForget ("s", new Action<int> (stalled.On), 1);
			Assert.True (stalled.Started.WaitOne (5000));
			AsyncHelper.DisposeClient (stalled.ClientID);
			AsyncHelper.FireAndForget ("s", new Action<int> (next.On), 2);
			Assert.Equal (new[] { 2 }, Eventually (next, 1));
			// Releases the blocked handler so its thread can finish.
			stalled.Gate.Set ();
		}

		[Fact]
		public void RawAndAcknowledgedCallsBypassTheQueues ()
		{
			Sink s = NewSink ();
			ManualResetEvent done = new ManualResetEvent (false);
			// FireAcknowledge signals done after the call, so Got is read right after the wait,
			// with no polling.
			AsyncHelper.FireAcknowledge (new Action<int> (s.On), done, 4);
			Assert.True (done.WaitOne (5000));
			Assert.Equal (new[] { 4 }, s.Got ());
			AsyncHelper.FireAndForgetRaw (new Action<int> (s.On), 6);
			Assert.Equal (new[] { 4, 6 }, Eventually (s, 2));
		}

		[Fact]
		public void MonitorNamesARemoteSink ()
		{
			// Creating the sink in a second AppDomain makes remote a proxy that has an ObjRef URI.
			AppDomain domain = AppDomain.CreateDomain ("sinks", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				Sink remote = (Sink) domain.CreateInstanceAndUnwrap (typeof (Sink).Assembly.FullName, typeof (Sink).FullName);
				remote.ClientID = Guid.NewGuid ().ToString ();
				// The monitor is a process-wide singleton, so it is enabled only around this call
				// and switched off again in finally.
				MTBMonitor.Instance.IsEnabled = true;
				try
				{
					AsyncHelper.FireAndForget ("remoteSink", new Action<int> (remote.On), 7);
				}
				finally
				{
					MTBMonitor.Instance.IsEnabled = false;
				}
				Assert.Equal ("remoteSink", MTBMonitor.Instance.MTBNamesFromURI[RemotingServices.GetObjRefForProxy (remote).URI]);
				Assert.Equal (new[] { 7 }, Eventually (remote, 1));
			}
			finally
			{
				AppDomain.Unload (domain);
			}
		}

		[Fact]
		public void TraceEventExceptionNamesTheEvent ()
		{
			StringWriter text = new StringWriter ();
			TextWriterTraceListener listener = new TextWriterTraceListener (text);
			Trace.Listeners.Add (listener);
			try
			{
				AsyncHelper.TraceEventException (new Exception ("boom"), new Action<int> (NewSink ().On));
				// A null exception and a null delegate must not throw; the trace is expected to
				// show "(unknown function)" instead.
				AsyncHelper.TraceEventException (null, null);
			}
			finally
			{
				Trace.Listeners.Remove (listener);
			}
			// Flushes before the written text is read.
			listener.Flush ();
			Assert.Contains ("Exception while calling 'Void On(Int32)'", text.ToString ());
			Assert.Contains ("Exception message: boom", text.ToString ());
			Assert.Contains ("(unknown function)", text.ToString ());
		}
	}
}
