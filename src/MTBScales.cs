/*
 * Keeps one scale per unit in a SortedList and builds the scales from XML. InitFromXML reads the
 * shared ADRange once, then adds one scale per ScaledRange child: a custom class found by name, a
 * sample table, or a plain min/max mapping. The typed indexer throws for an unknown unit, and
 * equality compares the scales in sorted key order.
 */
using System;
using System.Xml;
using System.Collections;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBScales : SortedList
	{
		public MTBScales() : base()
		{
		}
		public MTBScale this[object unit] 
		{
			get
			{
				// SortedList's own indexer would return null for a missing key; here the lookup
				// throws instead, carrying a resource message and the requested unit.
				if (!this.ContainsKey (unit))
				{
					String s = MTBResource.Instance.GetResString ("errUnitNotAvailable");
					Api.MTBExceptionCode code = unchecked((Api.MTBExceptionCode)(-2147217389));
					throw new Api.MTBException (s, code, unit);
				}
				return ((MTBScale) (base[unit]));
			}
			set
			{
				base[unit] = value;
			}
		}
		new public MTBScale GetByIndex (int index)
		{
			return ((MTBScale) (base.GetByIndex (index)));
		}
		public static bool operator == (MTBScales left, MTBScales right)
		{
			if (Object.Equals (left, null))
				if (Object.Equals (right, null))
					return true;
				else
					return false;
			else
				return (left.Equals (right));
		}

		public static bool operator != (MTBScales left, MTBScales right)
		{
			if (Object.Equals (left, null))
				if (Object.Equals (right, null))
					return false;
				else
					return true;
			else
				return !(left.Equals (right));
		}
		public override bool Equals(object obj)
		{
			if (Object.Equals (obj, null))
				return false;
			// Only the scales are compared, position by position in sorted key order; the unit
			// keys themselves are not compared.
			MTBScales _obj = (MTBScales) obj;
			if (this.Count != _obj.Count)
				return false;

			for (int i=0; i<Count; i++)
				if (!this.GetByIndex(i).Equals (_obj.GetByIndex(i)))
					return false;
			return true;
		}
		public override int GetHashCode()
		{
			// XOR of the scales' hash codes does not depend on order, so lists holding equal
			// scales give equal hashes.
			int result = 0;
			for (int i=0; i<Count; i++)
				result = result ^ GetByIndex(i).GetHashCode();
			return result;
		}

		public void InitFromXML (XmlNode node, ref String defaultUnit)
		{
			InitFromXML(node, ref defaultUnit, false);
		}
	
		public void InitFromXML (XmlNode node, ref String defaultUnit, bool invert)
		{
			// ADRange with integer Min and Max attributes is required; a missing element or
			// attribute throws.
			XmlNode _ADRange = node["ADRange"];
			string attributeText = _ADRange.Attributes["Min"].InnerXml;
			int minAD = Int32.Parse (attributeText);
			attributeText = _ADRange.Attributes["Max"].InnerXml;
			int maxAD = Int32.Parse (attributeText);

			// read scales
			foreach (XmlNode n in node.SelectNodes ("ScaledRange"))
			{
				String unit = n.Attributes["Unit"].InnerXml;
				// defaultUnit must not be null; when it is empty it takes the first unit read.
				if (defaultUnit.Length<=0)
					defaultUnit = unit;
				MTBScale _scale = new MTBScale (unit);
				String myClass = MTBTool.GetStringAttribute (n.Attributes, "Class", "");
				if (myClass.Length>0)
				{ // custom scale class
					// The class is resolved in this namespace, in this library's assembly of the
					// running version; throwOnError is true, so an unknown name throws.
					Type custScaleClass = Type.GetType (String.Format(
						"ZENLELIO.MTB.MicControl.{0}, MTBMicControl, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", myClass, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version), true); 
					// With null arguments the parameterless constructor is used; the instance then
					// gets the ADRange node, its own node and the invert flag.
					MTBCustomScale cust = (MTBCustomScale) Activator.CreateInstance (custScaleClass, null);
					if (cust != null)
					{
						cust.InitFromXML (_ADRange, n, invert);
						_scale.CustomScale = cust;
					}
				}
				else
				{	// default interpolation scale
					String str_max = n.Attributes["Max"].InnerXml;
					String str_min = n.Attributes["Min"].InnerXml;
					double max = 0.0;
					double min = 0.0;
					// Invert swaps only the Min and Max attributes; sample values are read
					// unchanged.
					if (invert)
					{
						max = Double.Parse (str_min, System.Globalization.CultureInfo.InvariantCulture);
						min = Double.Parse (str_max, System.Globalization.CultureInfo.InvariantCulture);
					}
					else
					{
						min = Double.Parse (str_min, System.Globalization.CultureInfo.InvariantCulture);
						max = Double.Parse (str_max, System.Globalization.CultureInfo.InvariantCulture);
					}
					// scale table?
					if (n.HasChildNodes)
					{	// count nodes
						// Two extra columns hold the end points: with three Sample children and
						// ADRange 0 to 1000 the table has five columns, (0, min), the three
						// samples in document order, then (1000, max); row 0 holds AD values, row
						// 1 scaled values.
						int nodeCount = n.ChildNodes.Count + 2;
						double[,] table = new double[2, nodeCount];
						// set 1st and last values
						table[0, 0] = minAD;
						table[1, 0] = min;
						table[0, nodeCount - 1] = maxAD;
						table[1, nodeCount - 1] = max;
						int x = 1;
						foreach (XmlNode rowNode in n.SelectNodes("Sample"))
						{
							attributeText = rowNode.Attributes["AD"].InnerXml;
							table[0, x] = Double.Parse (attributeText, System.Globalization.CultureInfo.InvariantCulture);							
							attributeText = rowNode.Attributes["Scaled"].InnerXml;
							table[1, x] = Double.Parse (attributeText, System.Globalization.CultureInfo.InvariantCulture);
							x++;
						}
						_scale.SetScaleTable (table);
					}
					else
					{ // simple mapping
						_scale.SetScale (minAD, maxAD, min, max);
					}
				}
				// SortedList.Add throws on a duplicate key, so two ScaledRange nodes with the same
				// Unit fail.
				Add (unit, _scale);
			}
		}
	}
}
