using System;
using System.Globalization;
using System.Xml;
using ZENLELIO.MTB.MicControl;

namespace ScaleExample
{
	/// <summary>
	/// Loads a scales XML file and prints each unit with its scaled value at one AD position.
	/// </summary>
	class Program
	{
		static int Main (string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine ("usage: mono ScaleExample.exe <scales.xml> <AD position>");
				return 1;
			}
			XmlDocument doc = new XmlDocument ();
			doc.Load (args[0]);
			MTBScales scales = new MTBScales ();
			string defaultUnit = "";
			scales.InitFromXML (doc.DocumentElement, ref defaultUnit);

			int ad = Int32.Parse (args[1]);
			Console.WriteLine ("AD {0}, default unit {1}", ad, defaultUnit);
			foreach (string unit in scales.Keys)
				Console.WriteLine ("{0}: {1}", unit, scales[unit].GetScaledValue (ad).ToString (CultureInfo.InvariantCulture));
			return 0;
		}
	}
}
