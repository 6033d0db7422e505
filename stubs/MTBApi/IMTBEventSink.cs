// Stand-in for the microscope server's API assembly (ZENLELIO.MTB.Api), which can't be had:
// only the members that the library calls. Event sinks are the caller's.
namespace ZENLELIO.MTB.Api
{
	/// <summary>
	/// A client's event sink; events for one ClientID are delivered on one queue.
	/// </summary>
	public interface IMTBEventSink
	{
		string ClientID { get; }
	}
}
