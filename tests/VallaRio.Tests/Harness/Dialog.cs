using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace VallaRio.Tests
{
    /// <summary>
    /// Answers for the dialogs the program opens (Mono's WinForms: message boxes, file and
    /// folder dialogs, and the program's own forms).
    /// </summary>
    public static class Dialog
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static object Private(object target, string field)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, Instance);
                if (info != null)
                    return info.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static bool IsMessageBox(Form form) => form.GetType().Name == "MessageBoxForm";

        public static string Describe(Form form)
        {
            return IsMessageBox(form) ? form.Text + ": " + Private(form, "msgbox_text") : form.Text;
        }

        /// <summary>Closes a message box with the given button.</summary>
        public static Func<Form, bool> Reply(DialogResult result)
        {
            return form =>
            {
                form.DialogResult = result;
                return true;
            };
        }

        /// <summary>Types the files into an open or save dialog and presses its button.</summary>
        public static Func<Form, bool> Files(params string[] paths)
        {
            return form =>
            {
                var dialog = Private(form, "owner") as FileDialog;
                if (dialog == null)
                    return false;
                ((ComboBox)Private(dialog, "fileNameComboBox")).Text = paths.Length == 1 ? paths[0] : string.Join(" ", paths.Select(path => "\"" + path + "\""));
                ((Button)Private(dialog, "openSaveButton")).PerformClick();
                return true;
            };
        }

        /// <summary>Chooses a folder in a folder browser and presses OK.</summary>
        public static Func<Form, bool> Folder(string path)
        {
            return form =>
            {
                var dialog = Private(form, "owner") as FolderBrowserDialog;
                if (dialog == null)
                    return false;
                dialog.SelectedPath = path;
                ((Button)Private(dialog, "okButton")).PerformClick();
                return true;
            };
        }

        /// <summary>Works one of the program's own dialogs.</summary>
        public static Func<Form, bool> With<T>(Action<T> action) where T : Form
        {
            return form =>
            {
                var dialog = form as T;
                if (dialog == null)
                    return false;
                action(dialog);
                return true;
            };
        }

        /// <summary>Clicks a dialog's button (or any control with that text).</summary>
        public static void Click(Form form, string text)
        {
            var button = All(form).OfType<Button>().First(b => b.Text == text);
            button.PerformClick();
        }

        public static T Control<T>(Form form, string name) where T : Control
        {
            return (T)Private(form, name);
        }

        private static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var grandChild in All(child))
                    yield return grandChild;
            }
        }

        /// <summary>Closes a dialog nobody answered: message boxes with their first button, others cancelled.</summary>
        public static void Default(Form form)
        {
            if (IsMessageBox(form))
                ((Button[])Private(form, "buttons")).First(button => button != null).PerformClick();
            else
                form.DialogResult = DialogResult.Cancel;
        }
    }
}
