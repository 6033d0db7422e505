/*
 * Static helpers: inclusive integer range checks, a byte codec for Can29 buffers, and XML
 * attribute readers that fall back to defaults. Each Can29 value is stored in the reverse of
 * BitConverter's byte order, which on a little-endian host puts the most significant byte first:
 * the readers reverse bytes before BitConverter and the writer reverses its output. Reader and
 * writer must therefore agree on each type's width, which Can29Size supplies. The string form
 * carries no length or terminator, so it always runs to the end of the buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Text;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;

namespace ZENLELIO.MTB.MicControl
{
	//! utility tools
	public class MTBTool
	{
		#region common methods

		public MTBTool()
		{
		}
		
		public static bool IsInRange (int val, int mid, int tol)
		{
			// Both bounds are inclusive: with mid 5 and tol 2, values 3 to 7 pass and 8 fails.
			return (val >= (mid-tol) && val <= (mid+tol));
		}

		public static bool IsOutRange (int val, int mid, int tol)
		{
			// Exact negation of IsInRange for the same arguments.
			return (val < (mid-tol) || val > (mid+tol));
		}

		public static int LimitToRange (int val, int lowerLimit, int upperLimit)
		{
			if (val < lowerLimit)
				return lowerLimit;
			if (val > upperLimit)
				return upperLimit;
			return val;
		}
	
		/// <summary>
		/// Each byte becomes the char with the same code, 0 to 255, without going through any code
		/// page.
		/// </summary>
		public static String ByteArrayToString (byte[] toConvert)
		{
			// Convert the array to a string
			StringBuilder result = new StringBuilder (toConvert.Length);
			for (int i=0; i<toConvert.Length; i++)
				result.Append ((char) toConvert[i]);
			return result.ToString ();
		}

		// Converts a string to a byte array
		public static byte[] StringToByteArray (String toConvert)
		{
			return Encoding.GetEncoding (1252).GetBytes (toConvert);
		}


		public static short ConvertCan29Short (byte[] dataArray, int index)
		{
			// Example: bytes 0x01, 0x02 at index are reversed to 0x02, 0x01, which BitConverter on
			// a little-endian host reads as 0x0102, that is 258.
			return BitConverter.ToInt16 (MTBTool.Reverse(dataArray, index, 2), 0);
		}
		
		public static ushort ConvertCan29UShort (byte[] dataArray, int index)
		{
			return BitConverter.ToUInt16 (MTBTool.Reverse(dataArray, index, 2), 0);
		}

		public static int ConvertCan29Long (byte[] dataArray, int index)
		{			
			return BitConverter.ToInt32 (MTBTool.Reverse(dataArray, index, 4), 0);
		}

		public static uint ConvertCan29ULong (byte[] dataArray, int index)
		{			
			return BitConverter.ToUInt32 (MTBTool.Reverse(dataArray, index, 4), 0);
		}

		public static float ConvertCan29Float (byte[] dataArray, int index)
		{
			return BitConverter.ToSingle (MTBTool.Reverse(dataArray, index, 4), 0);
		}

		public static double ConvertCan29Double (byte[] dataArray, int index)
		{
			return BitConverter.ToDouble (MTBTool.Reverse(dataArray, index, 8), 0);
		}

		public static string ConvertCan29String (byte[] dataArray, int index)
		{
			// Takes every byte from index to the end; an index equal to the length gives an empty
			// string.
			byte[] tmpStr = new byte[dataArray.Length - index];
			Array.Copy (dataArray, index, tmpStr, 0, dataArray.Length-index);
			return ByteArrayToString (tmpStr);
		}

		/// <summary>
		/// Fields are read back to back, with the offset advanced by the width the encoder writes; a
		/// string takes the rest, so it must be the last type.
		/// </summary>
		public static object[] ConvertCan29Data (byte[] dataArray, params Type[] types)
		{
			int idx = 0;

			object[] endData = new object[types.Length];
			// Example: types short, int, string read the short at offset 0, the int at 2 and the
			// string from 6 to the end.
			for (int i=0; i<types.Length; i++)
			{
				endData[i] = ConvertCan29Data(dataArray, idx, types[i]);

				if (types[i] != typeof(string))
				{
					idx += Can29Size (types[i]);
				}
			}
			return endData;
		}

		public static object ConvertCan29Data (byte[] dataArray, int index, Type type)
		{
			Object res = null;
			if (type == typeof (string))
				res = ConvertCan29String (dataArray, index);
			else
			{
				// The Can29Size bytes are copied in reverse order; a type not matched below leaves
				// the result null.
				byte[] reversed = MTBTool.Reverse (dataArray, index, Can29Size (type));

				if (type == typeof (bool))
					res = BitConverter.ToBoolean (reversed, 0);
				else if (type == typeof (char))
					res = BitConverter.ToChar (reversed, 0);
				else if (type == typeof (double))
					res = BitConverter.ToDouble (reversed, 0);
				else if (type == typeof (float))
					res = BitConverter.ToSingle (reversed, 0);
				else if (type == typeof (short))
					res = BitConverter.ToInt16 (reversed, 0);
				else if (type == typeof (int))
					res = BitConverter.ToInt32 (reversed, 0);
				else if (type == typeof (long))
					res = BitConverter.ToInt64 (reversed, 0);
				else if (type == typeof (ushort))
					res = BitConverter.ToUInt16 (reversed, 0);
				else if (type == typeof (uint))
					res = BitConverter.ToUInt32 (reversed, 0);
				else if (type == typeof (ulong))
					res = BitConverter.ToUInt64 (reversed, 0);
				else if (type == typeof (byte))
					res = reversed[0];
				else if (type == typeof (sbyte))
					res = (sbyte)reversed[0];
			}
			return res;		
		}

		/// <summary>
		/// The width the encoder writes: bool 1 byte and char 2, as BitConverter gives them.
		/// </summary>
		private static int Can29Size (Type type)
		{
			// Marshal.SizeOf alone gives the marshalled width, 4 for bool and 1 for char, which
			// would not match the byte count BitConverter produces.
			return type == typeof (bool) ? 1 : type == typeof (char) ? 2 : Marshal.SizeOf (type);
		}

		public static byte[] ConvertCan29Data(params object[] datas)
		{
			ArrayList allBytes = new ArrayList();

			foreach (object data in datas)
			{
				// A null element throws here; an element of a type not listed below adds no bytes.
				Type dataType = data.GetType();

				if (dataType == (typeof (bool)))
					allBytes.AddRange(Reverse(BitConverter.GetBytes ((bool) data)));
				else if (dataType == (typeof (char)))
					allBytes.AddRange(Reverse(BitConverter.GetBytes ((char) data)));
				else if (dataType == (typeof (double)))
					allBytes.AddRange(Reverse(BitConverter.GetBytes ((double) data)));
				else if (dataType == (typeof (float)))
					allBytes.AddRange(Reverse(BitConverter.GetBytes ((float) data)));
				else if (dataType == (typeof (short)))
					allBytes.AddRange(Reverse(BitConverter.GetBytes ((short) data)));
				else if (dataType == (typeof (int)))
					allBytes.AddRange(Reverse(BitConverter.GetBytes ((int) data)));
				else if (dataType == (typeof (long)))
					allBytes.AddRange(Reverse(BitConverter.GetBytes ((long) data)));
				else if (dataType == (typeof (ushort)))
					allBytes.AddRange(Reverse(BitConverter.GetBytes ((ushort) data)));
				else if (dataType == (typeof (uint)))
					allBytes.AddRange(Reverse(BitConverter.GetBytes ((uint) data)));
				else if (dataType == (typeof (ulong)))
					allBytes.AddRange(Reverse(BitConverter.GetBytes ((ulong) data)));
				else if (dataType == (typeof (sbyte)))
					allBytes.Add ((byte)(sbyte)data);
				else if (dataType == (typeof (byte)))
					allBytes.Add ((byte) data);
				else if (dataType == (typeof (byte[])))
					allBytes.AddRange ((byte[])data);
				else if (dataType == (typeof (string)))
				{
					// Each char becomes one byte; Convert.ToByte throws for a char above 255, and
					// no length or terminator is written.
					char[] chars = ((string)data).ToCharArray();
					foreach (char c in chars)
						allBytes.Add (Convert.ToByte(c));
				}
			}

			return (byte[])allBytes.ToArray(typeof(byte));
		}


		private static byte[] Reverse(byte[] bytes)
		{
			// Reverses in place; every caller passes the fresh array from BitConverter.GetBytes,
			// so no shared data changes.
			Array.Reverse(bytes);
			return bytes;
		}

		private static byte[] Reverse(byte[] bytes, int start, int len)
		{
			// Copies len bytes starting at start into a new array in reverse order; the source is
			// left unchanged, and start plus len must not exceed its length.
			byte[] tmp = new byte[len];
			for (int i=0; i<len; i++)
				tmp[i] = bytes[start+len-i-1];
			return tmp;
		}

		public static string GetStringAttribute (XmlAttributeCollection attributes, String attributeName, string defaultValue)
		{
			// A missing attribute gives the default; a present but empty one gives an empty
			// string.
			XmlAttribute att = attributes[attributeName];
			if (att != null)
				return att.InnerXml;
			else
				return defaultValue;
		}

		public static int GetIntAttribute (XmlAttributeCollection attributes, String attributeName, int defaultValue)
		{
			String retStr = GetStringAttribute (attributes, attributeName, "");
			int retVal = 0;
			// A missing attribute arrives as an empty string and fails TryParse, so both missing
			// and non-numeric text give defaultValue; parsing uses the current culture.
			if (Int32.TryParse (retStr, out retVal))
				return retVal;
			else
				return defaultValue;
		}

		public static double GetDoubleAttribute (XmlAttributeCollection attributes, String attributeName, double defaultValue)
		{
			String retStr = GetStringAttribute (attributes, attributeName, "");
			double retVal = 0;
			// Invariant culture with NumberStyles.Float: "1.5" parses, while "1,5" or thousands
			// separators fail and give defaultValue.
			if (Double.TryParse (retStr, System.Globalization.NumberStyles.Float, 
				System.Globalization.CultureInfo.InvariantCulture, out retVal))
				return retVal;
			else
				return defaultValue;
		}
		#endregion common methods
	}
}
