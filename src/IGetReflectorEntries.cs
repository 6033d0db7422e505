/*
 * Read-only getters and nothing else: text fields as strings, one float, signed 16-bit limits,
 * signed-byte shifts, and four groups of five unsigned 16-bit values whose names differ only in
 * their group digit, 1 to 4.
 */
using System;

namespace ZENLELIO.MTB.MicControl
{
	// Summary: abstract interface for initialising MTB reflector entry structure
	public interface IGetReflectorEntries
	{
		string x10_LongName { get; }
		string x11_ID { get; }
		string x12_Usage { get; }
		string x13_ModuleType { get; }
		string x14_Ordernumber { get; }
		string x15_ShortName1 { get; }
		string x16_ShortName2 { get; }
		float x20_Magnification { get; }
		string x21_Contrast { get; }
		Int16 x22_LowerTransmission { get; }
		Int16 x23_UpperTransmission { get; }
		SByte x24_PixelShiftX { get; }
		SByte x25_PixelShiftY { get; }
		byte x26_Reflexion { get; }
		Int16 x27_LowerReflexion { get; }
		Int16 x28_UpperReflexion { get; }
		byte x29_Transmission { get; }
		Int16 x2A_LowerTransmission { get; }
		Int16 x2B_UpperTransmission { get; }
		/// <summary>
		/// Groups 1 to 4 share one layout of five members; adding another group means five new
		/// getters here and in every implementer.
		/// </summary>
		UInt16 x30_ExcLow1 { get; }
		UInt16 x31_ExcHigh1 { get; }
		UInt16 x32_Splitter1 { get; }
		UInt16 x33_EmisLow1 { get; }
		UInt16 x34_EmisHigh1 { get; }
		UInt16 x40_ExcLow2 { get; }
		UInt16 x41_ExcHigh2 { get; }
		UInt16 x42_Splitter2 { get; }
		UInt16 x43_EmisLow2 { get; }
		UInt16 x44_EmisHigh2 { get; }
		UInt16 x50_ExcLow3 { get; }
		UInt16 x51_ExcHigh3 { get; }
		UInt16 x52_Splitter3 { get; }
		UInt16 x53_EmisLow3 { get; }
		UInt16 x54_EmisHigh3 { get; }
		UInt16 x60_ExcLow4 { get; }
		UInt16 x61_ExcHigh4 { get; }
		UInt16 x62_Splitter4 { get; }
		UInt16 x63_EmisLow4 { get; }
		UInt16 x64_EmisHigh4 { get; }
		byte x65_Features { get; }
	}
}
