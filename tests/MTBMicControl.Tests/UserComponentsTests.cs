/*
 * Tests MTBCreateUserComponents. It turns caller-supplied entry objects into XML Node fragments
 * for objectives, reflector-type modules and REO reflectors, and merges one fragment into the user
 * components file through IMTBConfiguration. Entries implements all three entry interfaces, so one
 * class feeds every builder. MemoryConfiguration keeps the file in a string and counts writes, so
 * a test can tell whether a failed merge still wrote.
 */
using System;
using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl.Tests
{
	/// <summary>
	/// A caller's entries for objectives, reflectors and REO reflectors.
	/// </summary>
	public class Entries : IGetObjectiveEntries, IGetReflectorEntries, IGetREOReflectorEntries
	{
		/// <summary>
		/// Property names follow the three interfaces. Only those a test sets carry values; the
		/// rest keep their type's default.
		/// </summary>
		public string Name { get; set; }
		public string xn0_Name { get; set; }
		public string xn1_OrderID { get; set; }
		public float xn2_Magnification { get; set; }
		public float xn3_Aperture { get; set; }
		public string xn4_Immersion { get; set; }
		public string xn5_Contrast { get; set; }
		public UInt16 xn6_WorkingDistance { get; set; }
		public string xn7_ID { get; set; }
		public string xn8_Features { get; set; }
		public string xn9_Category { get; set; }
		public float xnA_CoverSlipThicknessMax { get; set; }
		public float xnB_CoverSlipThicknessMin { get; set; }
		public Int16 xnC_UpperTransmission { get; set; }
		public Int16 xnD_LowerTransmission { get; set; }
		/// <summary>
		/// The tests expect a prism value of 100 or more to leave TLDICPrism out of the objective
		/// fragment.
		/// </summary>
		public byte x8n_DICPrism { get; set; }
		public string x10_LongName { get; set; }
		public string x11_ID { get; set; }
		public string x12_Usage { get; set; }
		public string x13_ModuleType { get; set; }
		public string x14_Ordernumber { get; set; }
		public string x15_ShortName1 { get; set; }
		public string x16_ShortName2 { get; set; }
		public float x20_Magnification { get; set; }
		public string x21_Contrast { get; set; }
		public Int16 x22_LowerTransmission { get; set; }
		public Int16 x23_UpperTransmission { get; set; }
		public SByte x24_PixelShiftX { get; set; }
		public SByte x25_PixelShiftY { get; set; }
		public byte x26_Reflexion { get; set; }
		public Int16 x27_LowerReflexion { get; set; }
		public Int16 x28_UpperReflexion { get; set; }
		public byte x29_Transmission { get; set; }
		public Int16 x2A_LowerTransmission { get; set; }
		public Int16 x2B_UpperTransmission { get; set; }
		public UInt16 x30_ExcLow1 { get; set; }
		public UInt16 x31_ExcHigh1 { get; set; }
		public UInt16 x32_Splitter1 { get; set; }
		public UInt16 x33_EmisLow1 { get; set; }
		public UInt16 x34_EmisHigh1 { get; set; }
		public UInt16 x40_ExcLow2 { get; set; }
		public UInt16 x41_ExcHigh2 { get; set; }
		public UInt16 x42_Splitter2 { get; set; }
		public UInt16 x43_EmisLow2 { get; set; }
		public UInt16 x44_EmisHigh2 { get; set; }
		public UInt16 x50_ExcLow3 { get; set; }
		public UInt16 x51_ExcHigh3 { get; set; }
		public UInt16 x52_Splitter3 { get; set; }
		public UInt16 x53_EmisLow3 { get; set; }
		public UInt16 x54_EmisHigh3 { get; set; }
		public UInt16 x60_ExcLow4 { get; set; }
		public UInt16 x61_ExcHigh4 { get; set; }
		public UInt16 x62_Splitter4 { get; set; }
		public UInt16 x63_EmisLow4 { get; set; }
		public UInt16 x64_EmisHigh4 { get; set; }
		public byte x65_Features { get; set; }
	}

	/// <summary>
	/// A caller's configuration that keeps the user components file in memory.
	/// </summary>
	class MemoryConfiguration : IMTBConfiguration
	{
		/// <summary>
		/// ReadUserComponents returns this string and WriteUserComponents replaces it, so one field
		/// stands for the stored file.
		/// </summary>
		public string File;
		/// <summary>
		/// Counts WriteUserComponents calls so a test can check that a failed merge wrote nothing.
		/// </summary>
		public int Writes;
		public string ReadUserComponents () { return File; }
		public void WriteUserComponents (string userComponents) { File = userComponents; Writes++; }
	}

	public class UserComponentsTests
	{
		static Entries Objective (string id, byte prism)
		{
			// Immersion is set to "Oil" alone, yet the expected fragment lists "Air,Oil".
			return new Entries { xn0_Name = "Plan 10x", xn7_ID = id, xn2_Magnification = 10, xn3_Aperture = 0.25f,
				xn4_Immersion = "Oil", xnA_CoverSlipThicknessMax = 0.2f, xnB_CoverSlipThicknessMin = 0.1f, x8n_DICPrism = prism };
		}

		static Entries Reflector (string type, string id, byte features)
		{
			// The type string selects the fragment's shape, id and features feed the display name,
			// and the remaining fields give the tests known values to find.
			return new Entries { x13_ModuleType = type, x11_ID = id, x10_LongName = "Filter", x15_ShortName1 = "FS",
				x12_Usage = "u", x14_Ordernumber = "42", x20_Magnification = 1.25f, x21_Contrast = "c", x24_PixelShiftX = -1,
				x29_Transmission = 9, x30_ExcLow1 = 450, x65_Features = features };
		}

		[Fact]
		public void ObjectiveFragmentLeavesOutPrismsFrom100 ()
		{
			// Both Name and AutoConfigID are expected to take xn7_ID, while DisplayName takes
			// xn0_Name.
			string xml = MTBCreateUserComponents.Objective (Objective ("O1", 2));
			Assert.Contains ("<Node Name='O1' Type='Objective' AutoConfigID='O1' DisplayName='Plan 10x'", xml);
			Assert.Contains ("<Magnification>10</Magnification><Aperture>0.25</Aperture><Immersion>Air,Oil</Immersion>", xml);
			Assert.Contains ("<CoverSlipMin>0.1</CoverSlipMin><CoverSlipMax>0.2</CoverSlipMax>", xml);
			Assert.Contains ("<TLDICPrism>2</TLDICPrism>", xml);
			Assert.DoesNotContain ("TLDICPrism", MTBCreateUserComponents.Objective (Objective ("O1", 100)));
		}

		/// <summary>
		/// Each row pairs a module type with substrings the generated fragment must contain,
		/// including the ACRModuleType value that row expects. An unrecognised type such as "Misc,
		/// " yields empty class, module type and icon.
		/// </summary>
		[Theory]
		[InlineData ("Reflector", "<Element Class='MTBCtrlReflector,MTBKernel'", "<Area><ExcitationLow>450</ExcitationLow>", "<Features>0</Features><ACRModuleType>2</ACRModuleType>", "PropReflector")]
		[InlineData ("Contrast", "<Contrast>c</Contrast><ACRModuleType>3</ACRModuleType>", "<XShift>-1</XShift>", "<Icon>ContrastElement</Icon>")]
		[InlineData ("Optovar", "<Magnification>1.25</Magnification><ACRModuleType>4</ACRModuleType>", "<Icon>Optovar</Icon>")]
		[InlineData ("Filter", "<Element Class='MTBCtrlChangerElement,MTBKernel'", "<ACRModuleType>5</ACRModuleType>")]
		[InlineData ("Beamsplitter", "<ACRModuleType>6</ACRModuleType>", "<Transm>9</Transm>")]
		[InlineData ("Fluorochrome", "<ACRModuleType>7</ACRModuleType><ACRVersion>1</ACRVersion></Element>")]
		[InlineData ("Misc, ", "<Element Class=',MTBKernel'", "<ACRModuleType></ACRModuleType>", "<Icon></Icon>")]
		public void ReflectorFragmentFollowsModuleType (string type, params string[] parts)
		{
			string xml = MTBCreateUserComponents.Reflector (Reflector (type, "R1", 0));
			foreach (string part in parts)
				Assert.Contains (part, xml);
			// Only Reflector adds an Area block, and only Fluorochrome omits OrderNo.
			Assert.Equal (type == "Reflector", xml.Contains ("<Area>"));
			Assert.Equal (type != "Fluorochrome", xml.Contains ("<OrderNo>42</OrderNo>"));
		}

		[Fact]
		public void ReflectorDisplayNameRules ()
		{
			// DisplayName is ShortName1 plus LongName, and features value 1 inserts "HE". An id
			// starting "User." uses LongName alone. Null input yields an empty string, and type
			// "Lamp" throws.
			Assert.Contains ("DisplayName='FS Filter'", MTBCreateUserComponents.Reflector (Reflector ("Reflector", "R1", 0)));
			Assert.Contains ("DisplayName='FS HE Filter'", MTBCreateUserComponents.Reflector (Reflector ("Reflector", "R1", 1)));
			Assert.Contains ("DisplayName='Filter'", MTBCreateUserComponents.Reflector (Reflector ("Reflector", "User.R1", 1)));
			Assert.Equal ("", MTBCreateUserComponents.Reflector (null));
			Assert.Throws<ArgumentException> (() => MTBCreateUserComponents.Reflector (Reflector ("Lamp", "R1", 0)));
			Assert.StartsWith ("<Node Name='REO' Type='REO_Reflector' AutoConfigID='REO'",
				MTBCreateUserComponents.REOReflector (new Entries { Name = "REO" }));
		}

		[Fact]
		public void AddToUserComponentsFileReplacesTheNodeOfTheSameName ()
		{
			// The file starts with a node named O1, with an Old child, and a second node named
			// Other.
			MemoryConfiguration config = new MemoryConfiguration
				{ File = "<UserComponents><Nodes><Node Name='O1'><Old/></Node><Node Name='Other'/></Nodes></UserComponents>" };
			// The return value is the node as placed in the merged file, so its attributes can be
			// read back.
			XmlNode added = MTBCreateUserComponents.AddToUserComponentsFile (config, MTBCreateUserComponents.Objective (Objective ("O1", 2)));
			Assert.Equal ("Objective", added.Attributes["Type"].Value);

			XmlDocument file = new XmlDocument ();
			file.LoadXml (config.File);
			// Still two nodes: the new O1 replaces the old one rather than being added beside it,
			// so the Old child is gone.
			Assert.Equal (2, file.SelectNodes ("/UserComponents/Nodes/Node").Count);
			Assert.Equal ("Objective", file.SelectSingleNode ("//Node[@Name='O1']/@Type").Value);
			Assert.Null (file.SelectSingleNode ("//Old"));

			// An unclosed fragment throws XmlException, and Writes staying at 1 shows the file was
			// not rewritten.
			Assert.Throws<XmlException> (() => MTBCreateUserComponents.AddToUserComponentsFile (config, "<Node Name='O2'>"));
			Assert.Equal (1, config.Writes);
		}
	}
}
