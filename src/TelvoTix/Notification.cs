/*
 * Lists the kinds of user notification and a callback signature for showing one against a host
 * control.
 */
using System;
using System.Windows.Forms;

namespace TelvoTix
{
	public enum NotifyType
	{
		INFO_MISC = 0,
		WARNING_MISC,
		ERROR_MISC,
		ERROR_FILE_OPEN,
		ERROR_PROJECT_LOAD,
		ERROR_PROJECT_SAVE,
		ERROR_CONNECTION_FAILED,
		ERROR_CONNECTION_REQUIRED,
		ERROR_FEATURE_ACTIVATION,
		ERROR_MISMATCH_PROJECT,
		ERROR_MISMATCH_LADDER,
		ERROR_LADDER_LOAD,
		ERROR_LADDER_RUN,
		ERROR_LADDER_STOP,
		ERROR_UNSUPPORTED_ON_PLATFORM,
		ERROR_MONITOR_FAILED,
		ERROR_EXCEPTION,
		COMPILE_FAILED,

		/// <summary>
		/// COMPILE_FAILED sits among the error kinds, while COMPILE_SUCCESS starts the non-error
		/// ones.
		/// </summary>
		COMPILE_SUCCESS,
		WARNING_TRIAL_VERSION,

		REQUEST_MISC,
		REQUEST_SAVE_PROJECT,
		REQUEST_SAVE_FILE,
		REQUEST_DOWNLOAD_PROJECT,
		REQUEST_FILE_OVERWRITE,
	}
	/// <summary>
	/// The exception may accompany the notification kind, and the returned DialogResult gives the
	/// outcome back to the caller.
	/// </summary>
	internal delegate DialogResult Notification(Control hostControl, NotifyType notify, Exception ex);
}
