using System.Collections;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Monitoring of event delivery: while enabled, a remote event sink's URI is mapped to its name.
	/// </summary>
	public class MTBMonitor
	{
		private static MTBMonitor m_Instance = new MTBMonitor ();
		private bool m_IsEnabled = false;
		private Hashtable m_NamesFromURI = new Hashtable ();

		public static MTBMonitor Instance
		{
			get { return m_Instance; }
		}

		public bool IsEnabled
		{
			get { return m_IsEnabled; }
			set { m_IsEnabled = value; }
		}

		public Hashtable MTBNamesFromURI
		{
			get { return m_NamesFromURI; }
		}
	}
}
