using System;
using System.Windows.Forms;

namespace TelvoTix
{
	/// <summary>
	/// The application as the platform code sees it: its main form, the platform's name, and the
	/// dialogs shown to the user.
	/// </summary>
	public static class IDE
	{
		public static Form ApplicationForm { get; set; }

		public static string PlatformName => "ObroVel";

		/// <summary>
		/// Returns the pressed button as the int value of a DialogResult.
		/// </summary>
		public static int NotifyUser(NotifyType note, string message)
		{
			return NotificationManager.NotifyUser(note, new Exception(message));
		}

		public static int NotifyUser(NotifyType note, Exception ex)
		{
			return NotificationManager.NotifyUser(note, ex);
		}
	}
}
