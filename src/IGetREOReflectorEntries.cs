namespace ZENLELIO.MTB.MicControl
{
	// Summary: abstract interface for initialising MTB REO Reflector entry structure
	public interface IGetREOReflectorEntries
	{
		/// <summary>
		/// Only a name is required of implementers.
		/// </summary>
		string Name { get; }
	}
}
