/*
 * Fifteen read-only getters and nothing else: implementers supply strings, floats, 16-bit integers
 * and one byte, and nothing here lets a caller change the values.
 */
using System;

namespace ZENLELIO.MTB.MicControl
{
	// Summary: abstract interface for initialising MTB objective entry structure
	public interface IGetObjectiveEntries
	{
		string xn0_Name { get; }
		string xn1_OrderID { get; }
		float xn2_Magnification { get; }
		float xn3_Aperture { get; }
		string xn4_Immersion { get; }
		string xn5_Contrast { get; }
		/// <summary>
		/// Working distance is the only unsigned 16-bit member; the two transmission members are
		/// signed.
		/// </summary>
		UInt16 xn6_WorkingDistance { get; }
		string xn7_ID { get; }
		string xn8_Features { get; }
		string xn9_Category { get; }
		float xnA_CoverSlipThicknessMax { get; }
		float xnB_CoverSlipThicknessMin { get; }
		Int16 xnC_UpperTransmission { get; }
		Int16 xnD_LowerTransmission { get; }
		byte x8n_DICPrism { get; }
	}
}
