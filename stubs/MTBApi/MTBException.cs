// Stand-in for the microscope server's API assembly (ZENLELIO.MTB.Api), which can't be had:
// only the members that the library calls.
using System;

namespace ZENLELIO.MTB.Api
{
	public enum MTBExceptionCode : int
	{
	}

	/// <summary>
	/// A server error: the given message, with the code as its HResult.
	/// </summary>
	public class MTBException : Exception
	{
		public MTBException (string message, MTBExceptionCode code, object info) : base (message)
		{
			HResult = (int) code;
		}
	}
}
