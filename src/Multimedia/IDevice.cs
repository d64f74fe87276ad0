using System.ComponentModel;

namespace Multimedia
{
	/// <summary>
	/// IMultimediaDevice defines an interface or I/O framework
	/// that abstracts the two devices away from the children class.
	/// </summary>
	public interface IDevice : System.IDisposable
	{
		/// <summary>
		/// Close device.
		/// </summary>
		void Close();

		/// <summary>
		/// Reset device.
		/// </summary>
		void Reset();

		/// <summary>
		/// Get device handle.
		/// </summary>
		int Handle { get; }

		/// <summary>
		/// Get/set currently synchronizing process if any.
		/// </summary>
		ISynchronizeInvoke SynchronizingObject { get; set; }

		/// <summary>
		/// Invoked when a buffer has been processed by the system.
		/// </summary>
		event System.EventHandler<BufferFinishedEventArgs> BufferFinished;
	}
}
