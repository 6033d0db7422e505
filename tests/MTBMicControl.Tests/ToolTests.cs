/*
 * Pins down MTBTool's helpers with fixed inputs. Covers inclusive range checks and clamping, code
 * page 1252 text conversion, big-endian reading and round-tripping of Can29 values, and XML
 * attribute reads that fall back to a default when a value is missing or fails to parse.
 */
using System;
using Xunit;

namespace ZENLELIO.MTB.MicControl.Tests
{
	public class ToolTests
	{
		[Fact]
		public void RangeHelpersTakeInclusiveBounds ()
		{
			// The third argument is the distance allowed on either side of the second, so 95 and
			// 105 are inside and 94 and 106 are outside. IsOutRange is the complement.
			Assert.True (MTBTool.IsInRange (95, 100, 5));
			Assert.True (MTBTool.IsInRange (105, 100, 5));
			Assert.False (MTBTool.IsInRange (106, 100, 5));
			Assert.False (MTBTool.IsOutRange (95, 100, 5));
			Assert.True (MTBTool.IsOutRange (94, 100, 5));
			Assert.Equal (0, MTBTool.LimitToRange (-1, 0, 10));
			Assert.Equal (10, MTBTool.LimitToRange (10, 0, 10));
			Assert.Equal (10, MTBTool.LimitToRange (11, 0, 10));
		}

		[Fact]
		public void TextAndBytesUseCodePage1252 ()
		{
			// In code page 1252, é is 0xE9 and € is the single byte 0x80.
			Assert.Equal (new byte[] { 0x41, 0xE9, 0x80 }, MTBTool.StringToByteArray ("A\u00E9\u20AC"));
			Assert.Equal ("A\u00E9", MTBTool.ByteArrayToString (new byte[] { 0x41, 0xE9 }));
		}

		[Fact]
		public void Can29ValuesAreBigEndian ()
		{
			// Bytes FF FE at offset 2 read as short −2 or ushort 65534, with the first byte most
			// significant; {1,2} gives 0x0102 = 258. The Long and ULong readers take four bytes,
			// as 4294967294 shows.
			byte[] data = { 0xFF, 0xFF, 0xFF, 0xFE, 0x41, 0x42 };
			Assert.Equal (-2, MTBTool.ConvertCan29Short (data, 2));
			Assert.Equal (65534, MTBTool.ConvertCan29UShort (data, 2));
			Assert.Equal (-2, MTBTool.ConvertCan29Long (data, 0));
			Assert.Equal (4294967294u, MTBTool.ConvertCan29ULong (data, 0));
			Assert.Equal (258, MTBTool.ConvertCan29Short (new byte[] { 1, 2 }, 0));
			Assert.Equal (1f, MTBTool.ConvertCan29Float (new byte[] { 0x3F, 0x80, 0, 0 }, 0));
			Assert.Equal (1.0, MTBTool.ConvertCan29Double (new byte[] { 0x3F, 0xF0, 0, 0, 0, 0, 0, 0 }, 0));
			Assert.Equal ("AB", MTBTool.ConvertCan29String (data, 4));
		}

		[Fact]
		public void Can29DataRoundTripsEveryListedType ()
		{
			// Holds one value of each supported type. Decoding with the values' own types must
			// give back equal values in the same order.
			object[] values = { true, 'Z', 1.5, 2.5f, (short) -3, 7, -8L, (ushort) 9, 10u, 11ul, (byte) 12, (sbyte) -13, "rest" };
			byte[] bytes = MTBTool.ConvertCan29Data (values);
			Assert.Equal (values, MTBTool.ConvertCan29Data (bytes, Array.ConvertAll (values, v => v.GetType ())));
		}

		[Fact]
		public void XmlAttributesFallBackToTheDefault ()
		{
			// Bad='x' cannot be parsed as a number, so the numeric reads return the default, just
			// as they do for a missing attribute.
			var attributes = ScaleTests.Xml ("<A S='text' I='12' D='1.5' Bad='x'/>").Attributes;
			Assert.Equal ("text", MTBTool.GetStringAttribute (attributes, "S", "none"));
			Assert.Equal ("none", MTBTool.GetStringAttribute (attributes, "Missing", "none"));
			Assert.Equal (12, MTBTool.GetIntAttribute (attributes, "I", -1));
			Assert.Equal (-1, MTBTool.GetIntAttribute (attributes, "Bad", -1));
			Assert.Equal (-1, MTBTool.GetIntAttribute (attributes, "Missing", -1));
			Assert.Equal (1.5, MTBTool.GetDoubleAttribute (attributes, "D", -1));
			Assert.Equal (-1, MTBTool.GetDoubleAttribute (attributes, "Bad", -1));
			Assert.Equal (-1, MTBTool.GetDoubleAttribute (attributes, "Missing", -1));
		}
	}
}
