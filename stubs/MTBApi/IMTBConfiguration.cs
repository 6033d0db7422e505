// Stand-in for the microscope server's API assembly (ZENLELIO.MTB.Api), which can't be had:
// only the members that the library calls. The caller hands in the implementation.
namespace ZENLELIO.MTB.Api
{
	/// <summary>
	/// The server's configuration: reads and writes the user components file as XML text.
	/// </summary>
	public interface IMTBConfiguration
	{
		string ReadUserComponents ();
		void WriteUserComponents (string userComponents);
	}
}
