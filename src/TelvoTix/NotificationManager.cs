/*
 * Shows modal message boxes for a NotifyType and returns the user's choice as an int. NotifyUser
 * routes the call through the main form's Invoke when a form exists, so the dialog runs on that
 * form's UI thread. DoNotify maps each type to its text, buttons and icon, appending the exception
 * message when one is given. Types without a case show nothing and report OK.
 */
using System;
using System.Windows.Forms;

namespace TelvoTix
{
  internal abstract class NotificationManager
  {
    public static int NotifyUser(NotifyType note, Exception ex = null)
    {
      var dialogResult = DialogResult.None;
      if(IDE.ApplicationForm != null)
      {
        // Invoke runs DoNotify synchronously on the form's owning thread, so a worker-thread
        // caller blocks until the dialog closes. The boxed result is cast back to DialogResult.
        dialogResult = (DialogResult)IDE.ApplicationForm.Invoke(new Notification(NotificationManager.DoNotify), new object[3] { IDE.ApplicationForm, note, ex });
      }
      else
      {
        // Without a main form the dialog is shown on the calling thread, and the null form is
        // passed as its owner.
        dialogResult = NotificationManager.DoNotify(IDE.ApplicationForm, note, ex);
      }
      // The DialogResult value is returned as an int, e.g. OK is 1, Cancel is 2, Yes is 6 and No
      // is 7.
      return (int)dialogResult;
    }

    private static DialogResult DoNotify(Control hostControl, NotifyType note, Exception ex = null)
    {
      // A null exception leaves only the fixed text of each message, e.g. "ERROR: " alone for
      // ERROR_MISC.
      var message = ex == null ? string.Empty : ex.Message;
      switch(note)
      {
        case NotifyType.INFO_MISC:
          return MessageBox.Show(hostControl, message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        case NotifyType.ERROR_MISC:
          return MessageBox.Show(hostControl, "ERROR: " + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        case NotifyType.WARNING_MISC:
          return MessageBox.Show(hostControl, "WARNING: " + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        case NotifyType.REQUEST_MISC:
          return MessageBox.Show(hostControl, message, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        case NotifyType.ERROR_FILE_OPEN:
          return MessageBox.Show(hostControl, "Could not open selected file.\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        case NotifyType.ERROR_PROJECT_LOAD:
          return MessageBox.Show(hostControl, "Error creating project\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        case NotifyType.ERROR_PROJECT_SAVE:
          return MessageBox.Show(hostControl, "Error saving the project\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        case NotifyType.ERROR_CONNECTION_FAILED:
          return MessageBox.Show(hostControl, "Could not connect to the " + IDE.PlatformName + " Device\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        case NotifyType.ERROR_FEATURE_ACTIVATION:
          return MessageBox.Show(hostControl, "Feature Activation Error.\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        case NotifyType.ERROR_LADDER_LOAD:
          return MessageBox.Show(hostControl, "Could not download the Ladder Program to the " + IDE.PlatformName + " Device\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        case NotifyType.ERROR_LADDER_RUN:
          return MessageBox.Show(hostControl, "Could not run the Ladder Program on the " + IDE.PlatformName + " Device\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        case NotifyType.ERROR_LADDER_STOP:
          return MessageBox.Show(hostControl, "Could not stop the Ladder Program on the " + IDE.PlatformName + " Device\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        case NotifyType.ERROR_CONNECTION_REQUIRED:
          return MessageBox.Show(hostControl, "Connection Required\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        case NotifyType.ERROR_MISMATCH_PROJECT:
          // This case and the others below that call Show without hostControl pass no owner
          // window.
          return MessageBox.Show("The active project on the " + IDE.PlatformName + " Device does not match the current project\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        case NotifyType.ERROR_MISMATCH_LADDER:
          return MessageBox.Show("The active program on the " + IDE.PlatformName + " Device does not match the current program\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        case NotifyType.ERROR_MONITOR_FAILED:
          return MessageBox.Show("Could not monitor the current connection " + IDE.PlatformName + " Device\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        case NotifyType.ERROR_UNSUPPORTED_ON_PLATFORM:
          // Rewraps the text and recurses as ERROR_MISC, so the user sees "ERROR: The selected
          // function..." with the original message after it.
          return NotificationManager.DoNotify(hostControl, NotifyType.ERROR_MISC, new Exception("The selected function is not supported on the current platform\n\n" + message));
        case NotifyType.ERROR_EXCEPTION:
          // A Yes answer means the caller should clear the exception.
          return MessageBox.Show("A Runtime Exception was detected.\n\n" + message + "\n\nClear this exception?", Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Hand);
        case NotifyType.COMPILE_FAILED:
          return MessageBox.Show("Build Error\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        case NotifyType.COMPILE_SUCCESS:
          return MessageBox.Show("Ladde Compile Success\n\n" + message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        case NotifyType.WARNING_TRIAL_VERSION:
          // Fixed trial-version text with its own caption. Any exception message is ignored.
          return MessageBox.Show("The TelvoTix Soft PLC will terminate in a few minutes. Get the full version now for uninterrupted use and even greater features!", "TelvoTix Soft PLC Trial Version Detected", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        case NotifyType.REQUEST_SAVE_PROJECT:
          // The blank-line separator is added only when there is a message, so an empty message
          // shows just the question.
          if(!string.IsNullOrEmpty(message))
            message += "\n\n";
          return MessageBox.Show(message + "Save changes to the current project?", Application.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
        case NotifyType.REQUEST_SAVE_FILE:
          return MessageBox.Show("Save changes to \"" + message + "\"?", Application.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
        case NotifyType.REQUEST_FILE_OVERWRITE:
          return MessageBox.Show("File \"" + message + "\" already exists. Overwrite?", Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
        case NotifyType.REQUEST_DOWNLOAD_PROJECT:
          if(!string.IsNullOrEmpty(message))
            message += "\n\n";
          return MessageBox.Show(message + "Download project to the " + IDE.PlatformName + " Device?", Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
        default:
          // Unknown types show no dialog and return OK, which a caller checking for OK or Yes
          // treats as a normal result.
          return DialogResult.OK;
      }
    }
  }
}
