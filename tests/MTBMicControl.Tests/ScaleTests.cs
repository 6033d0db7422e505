/*
 * Checks the scale classes against worked numbers. MTBScale is tested in linear mode through
 * SetScale and in table mode through SetScaleTable, and also with a caller-supplied MTBCustomScale
 * that takes over conversions. MTBScales is built from ADRange and ScaledRange XML, covering
 * inverted ranges, Sample tables and Class-loaded custom scales. The file also covers SplineTable
 * and content-based == on every scale type. Ranges and Xml are shared with ToolTests.
 */
using System;
using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl.Tests
{
	/// <summary>
	/// A caller's custom scale: twice the AD value.
	/// </summary>
	public class DoublingScale : MTBCustomScale
	{
		/// <summary>
		/// Conversions ignore the stored range and always use factor 2. SetRange only records the
		/// ends.
		/// </summary>
		public DoublingScale (string unit) { m_Unit = unit; }
		public override double ScaleFac { get { return 2; } }
		public override double Offset { get { return 0; } }
		public override void InitFromXML (XmlNode ADNode, XmlNode scaleNode, bool invert) { }
		public override void SetRange (int minAD, int maxAD, double minScaled, double maxScaled)
		{
			m_MinADValue = minAD; m_MaxADValue = maxAD; m_MinScaledValue = minScaled; m_MaxScaledValue = maxScaled;
		}
		/// <summary>
		/// The int cast truncates toward zero, so 7 becomes 3.
		/// </summary>
		public override int GetADValue (double scaledValue) { return (int) (scaledValue / 2); }
		public override double GetScaledValue (int ADValue) { return ADValue * 2; }
	}

	public class ScaleTests
	{
		/// <summary>
		/// AD 0..1000 with two units. um has no samples. deg has one Sample, and its expected
		/// values (30 at 500, 60 at 750) fit a table of (0,0), (500,30), (1000,90).
		/// </summary>
		internal const string Ranges = "<S><ADRange Min='0' Max='1000'/><ScaledRange Unit='um' Min='0' Max='50'/>"
			+ "<ScaledRange Unit='deg' Min='0' Max='90'><Sample AD='500' Scaled='30'/></ScaledRange></S>";

		internal static XmlNode Xml (string xml)
		{
			XmlDocument doc = new XmlDocument ();
			doc.LoadXml (xml);
			return doc.DocumentElement;
		}

		static MTBScale Linear (int minAD, int maxAD, double minScaled, double maxScaled)
		{
			MTBScale s = new MTBScale ("um");
			s.SetScale (minAD, maxAD, minScaled, maxScaled);
			return s;
		}

		/// <summary>
		/// The first half of the arguments holds AD values and the second half holds scaled values.
		/// Table(0,5,10,0,10,30) gives points (0,0), (5,10), (10,30). With an odd count the last
		/// argument is ignored.
		/// </summary>
		static MTBScale Table (params double[] adThenScaled)
		{
			int n = adThenScaled.Length / 2;
			double[,] t = new double[2, n];
			for (int i = 0; i < n; i++)
			{
				t[0, i] = adThenScaled[i];
				t[1, i] = adThenScaled[n + i];
			}
			MTBScale s = new MTBScale ("um");
			s.SetScaleTable (t);
			return s;
		}

		[Fact]
		public void LinearScaleConvertsBothWays ()
		{
			MTBScale s = Linear (0, 1000, 0, 50);
			// 400 × 50/1000 = 20, and back 20 × 1000/50 = 400.
			Assert.Equal (20, s.GetScaledValue (400));
			Assert.Equal (400, s.GetADValue (20));
		}

		[Fact]
		public void LinearScaleRules ()
		{
			// The factor is (0 − 50)/1000 = −0.05, but MinScaledValue and MaxScaledValue still
			// come back ordered as 0 and 50.
			MTBScale falling = Linear (0, 1000, 50, 0);
			Assert.Equal (-0.05, falling.ScaleFac);
			Assert.Equal (0, falling.MinScaledValue);
			Assert.Equal (50, falling.MaxScaledValue);

			// With minAD equal to maxAD there is no slope, and the test expects an identity
			// mapping both ways.
			MTBScale flat = Linear (5, 5, 0, 10);
			Assert.Equal (7, flat.GetScaledValue (7));
			Assert.Equal (7, flat.GetADValue (7));

			MTBScale unit = Linear (0, 10, 0, 10);
			// The expected 3 and −3 show halves rounding away from zero; banker's rounding would
			// give 2 and −2.
			Assert.Equal (3, unit.GetADValue (2.5));
			Assert.Equal (-3, unit.GetADValue (-2.5));
		}

		[Fact]
		public void TableScaleInterpolatesAndClamps ()
		{
			// 7 lies between (5,10) and (10,30), giving 10 + 2 × 20/5 = 18. ScaleFac 3 is (30 −
			// 0)/(10 − 0) across the whole table. Inputs outside the table clamp to 0 and 30.
			MTBScale s = Table (0, 5, 10, 0, 10, 30);
			Assert.Equal (18, s.GetScaledValue (7));
			Assert.Equal (7, s.GetADValue (18));
			Assert.Equal (3, s.ScaleFac);
			Assert.Equal (0, s.GetScaledValue (-3));
			Assert.Equal (30, s.GetScaledValue (12));

			// Two samples at the same AD value are expected to leave the scale linear, with scaled
			// ends 1 and 9.
			MTBScale single = Table (5, 5, 1, 9);
			Assert.Equal ("linear", single.ScaleType);
			Assert.Equal (1, single.MinScaledValue);
			Assert.Equal (9, single.MaxScaledValue);
		}

		[Fact]
		public void ChangeMaxADValueKeepsScaledEnds ()
		{
			// The scaled ends stay at 0..50 while AD now spans 0..2000, so the factor becomes
			// 50/2000 = 0.025.
			MTBScale linear = Linear (0, 1000, 0, 50);
			linear.ChangeMaxADValue (2000);
			Assert.Equal (0.025, linear.ScaleFac);
			Assert.Equal (50, linear.GetScaledValue (2000));

			// A falling scale keeps 50 at AD 0, so 400 gives 50 − 400 × 0.025 = 40.
			MTBScale falling = Linear (0, 1000, 50, 0);
			falling.ChangeMaxADValue (2000);
			Assert.Equal (-0.025, falling.ScaleFac);
			Assert.Equal (50, falling.GetScaledValue (0));
			Assert.Equal (40, falling.GetScaledValue (400));
			Assert.Equal (0, falling.GetScaledValue (2000));

			// The expected 14 at AD 8 fits points (0,0), (5,10), (20,30): only the last sample
			// moves to the new maximum, giving 10 + 3 × 20/15 = 14.
			MTBScale table = Table (0, 5, 10, 0, 10, 30);
			table.ChangeMaxADValue (20);
			Assert.Equal (20, table.MaxADValue);
			Assert.Equal (30, table.GetScaledValue (20));
			Assert.Equal (14, table.GetScaledValue (8), 9);
		}

		[Fact]
		public void CustomScaleTakesOverConversions ()
		{
			DoublingScale custom = new DoublingScale ("px");
			custom.SetRange (0, 100, 0, 200);
			MTBScale s = new MTBScale ("um");
			// Once assigned, the custom scale supplies Unit, ScaleFac, range and conversions, so
			// "um" from the constructor is replaced by "px".
			s.CustomScale = custom;
			Assert.Equal ("px", s.Unit);
			Assert.Equal (2, s.ScaleFac);
			Assert.Equal (100, s.MaxADValue);
			Assert.Equal (200, s.MaxScaledValue);
			Assert.Equal (6, s.GetScaledValue (3));
			Assert.Equal (3, s.GetADValue (6));
		}

		[Fact]
		public void ScalesFromXmlTakeLinearAndTableRanges ()
		{
			MTBScales scales = new MTBScales ();
			string unit = "";
			// An empty default unit comes back as the first ScaledRange's unit, "um".
			scales.InitFromXML (Xml (Ranges), ref unit);
			Assert.Equal ("um", unit);
			Assert.Equal (20, scales["um"].GetScaledValue (400));
			Assert.Equal ("interpolation", scales["deg"].ScaleType);
			Assert.Equal (30, scales["deg"].GetScaledValue (500));
			Assert.Equal (60, scales["deg"].GetScaledValue (750));

			MTBScales inverted = new MTBScales ();
			string given = "deg";
			// A non-empty default stays as given. With invert, each unit's scaled ends swap: um
			// gives 50 at AD 0, and deg runs from 90 down to 0.
			inverted.InitFromXML (Xml (Ranges), ref given, true);
			Assert.Equal ("deg", given);
			Assert.Equal (50, inverted["um"].GetScaledValue (0));
			Assert.Equal (90, inverted["deg"].GetScaledValue (0));
			Assert.Equal (0, inverted["deg"].GetScaledValue (1000));
		}

		[Fact]
		public void ScalesFromXmlRejectUnknownAndRepeatedUnits ()
		{
			MTBScales scales = new MTBScales ();
			string unit = "";
			scales.InitFromXML (Xml (Ranges), ref unit);
			// An unknown unit throws MTBException carrying the errUnitNotAvailable text from
			// MTBResource.
			MTBException e = Assert.Throws<MTBException> (() => scales["mm"]);
			Assert.False (String.IsNullOrEmpty (e.Message));
			Assert.Equal (MTBResource.Instance.GetResString ("errUnitNotAvailable"), e.Message);
			// Loading the same ranges into an already filled MTBScales repeats the units and
			// throws ArgumentException.
			Assert.Throws<ArgumentException> (() => scales.InitFromXML (Xml (Ranges), ref unit));
		}

		[Fact]
		public void ScalesFromXmlLoadACustomClass ()
		{
			// The Class attribute names the type that becomes the unit's CustomScale. An unknown
			// name throws TypeLoadException.
			const string custom = "<S><ADRange Min='0' Max='1000'/><ScaledRange Unit='mm' Class='MTBLinearScale' Min='0' Max='50'/></S>";
			MTBScales scales = new MTBScales (), inverted = new MTBScales ();
			string unit = "";
			scales.InitFromXML (Xml (custom), ref unit);
			inverted.InitFromXML (Xml (custom), ref unit, true);
			MTBScale mm = scales["mm"];
			Assert.IsType<MTBLinearScale> (mm.CustomScale);
			Assert.Equal (20, mm.GetScaledValue (400));
			Assert.Equal (400, mm.GetADValue (20));
			// Inverted, the range runs 50 down to 0, so 400 gives 50 − 400 × 0.05 = 30.
			Assert.Equal (30, inverted["mm"].GetScaledValue (400));
			Assert.Equal (400, inverted["mm"].GetADValue (30));

			// The change passes through to the custom scale. 400 then gives 400 × 50/2000 = 10,
			// and inverted gives 50 − 400 × 0.025 = 40.
			mm.ChangeMaxADValue (2000);
			Assert.Equal (2000, mm.CustomScale.MaxADValue);
			Assert.Equal (2000, mm.MaxADValue);
			Assert.Equal (10, mm.GetScaledValue (400));
			inverted["mm"].ChangeMaxADValue (2000);
			Assert.Equal (40, inverted["mm"].GetScaledValue (400));

			Assert.Throws<TypeLoadException> (() => new MTBScales ().InitFromXML (Xml (custom.Replace ("MTBLinearScale", "NoSuchScale")), ref unit));
		}

		[Fact]
		public void SplineTableFollowsTheNaturalSpline ()
		{
			SplineTable spline = new SplineTable ();
			// A natural spline has zero second derivative at both ends. With h = 50, the middle
			// equation gives (100/3)·M1 = 40/50 − 10/50 − 10/50 = 0.4, so M1 = 0.012. At 125 the
			// line gives 5, minus 0.375 × 0.012 × 2500/6 = 1.875, so the result is 3.125.
			spline.SetScaleTable (new double[,] { { 100, 150, 200 }, { 0, 10, 40 } });
			Assert.Equal (3.125, spline.GetYValue (125), 9);
			Assert.Equal (150, spline.GetXValue (spline.GetYValue (150)));
		}

		[Fact]
		public void EqualityComparesContent ()
		{
			// == compares content, not references, and null == null holds for each type.
			Assert.True (Table (0, 5, 10, 0, 10, 30) == Table (0, 5, 10, 0, 10, 30));
			Assert.True (Table (0, 5, 10, 0, 10, 30) != Table (0, 5, 20, 0, 10, 30));
			Assert.True (Linear (0, 1000, 0, 50) == Linear (0, 1000, 0, 50));
			Assert.True (Linear (0, 1000, 0, 50) != Linear (0, 900, 0, 50));
			Assert.True (Linear (0, 1000, 0, 50) != Linear (0, 1000, 0, 60));
			Assert.True ((MTBScale) null == null);

			double[,] samples = { { 0, 5, 10 }, { 0, 10, 30 } };
			Interpolation i1 = new Interpolation (), i2 = new Interpolation (), i3 = new Interpolation ();
			i1.SetScaleTable (samples);
			i2.SetScaleTable ((double[,]) samples.Clone ());
			i3.SetScaleTable (new double[,] { { 0, 5, 10 }, { 0, 11, 30 } });
			Assert.True (i1 == i2);
			Assert.True (i1 != i3);
			Assert.True ((Interpolation) null == null);

			SplineTable s1 = new SplineTable (), s2 = new SplineTable (), s3 = new SplineTable ();
			s1.SetScaleTable (samples);
			s2.SetScaleTable ((double[,]) samples.Clone ());
			s3.SetScaleTable (new double[,] { { 0, 5, 10 }, { 0, 11, 30 } });
			Assert.True (s1 == s2);
			Assert.True (s1 != s3);
			Assert.True ((SplineTable) null == null);

			DoublingScale c1 = new DoublingScale ("px"), c2 = new DoublingScale ("px"), c3 = new DoublingScale ("px");
			c1.SetRange (0, 100, 0, 200);
			c2.SetRange (0, 100, 0, 200);
			c3.SetRange (0, 100, 0, 300);
			Assert.True (c1 == c2);
			Assert.True (c1 != c3);
			Assert.True ((MTBCustomScale) null == null);

			MTBScales a = new MTBScales (), b = new MTBScales (), c = new MTBScales ();
			string unit = "";
			a.InitFromXML (Xml (Ranges), ref unit);
			b.InitFromXML (Xml (Ranges), ref unit);
			// c differs from a only in ADRange Max (900), which alone must make them unequal.
			c.InitFromXML (Xml (Ranges.Replace ("Max='1000'", "Max='900'")), ref unit);
			Assert.True (a == b);
			Assert.True (a != c);
			Assert.True ((MTBScales) null == null);
		}
	}
}
