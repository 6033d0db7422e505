/*
 * Keeps one ResourceManager over the assembly's embedded MTBResource strings behind a shared
 * static instance, so callers look up library text by id through GetResString.
 */
using System;
using System.Resources;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// The library's strings, from the embedded MTBResource.resx.
	/// </summary>
	public class MTBResource
	{
		private static MTBResource m_Instance = new MTBResource ();
		private ResourceManager m_Resources = new ResourceManager ("ZENLELIO.MTB.MicControl.MTBResource", typeof (MTBResource).Assembly);

		public static MTBResource Instance
		{
			get { return m_Instance; }
		}

		public string GetResString (string id)
		{
			return m_Resources.GetString (id);
		}
	}
}
