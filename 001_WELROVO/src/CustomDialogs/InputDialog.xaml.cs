/*
 * A modal window that asks for one line of text; GetInputFromDialog builds it, shows it over the
 * active window and returns the typed text together with whether OK was pressed.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Core;

namespace WELROVO.CustomDialogs
{
    /// <summary>
    /// Asks for one line of text.
    /// </summary>
    public partial class InputDialog : DXWindow
    {
        public enum InputDialogResults
        {
            Ok,
            Cancel
        }

        /// <summary>
        /// Starts as Cancel, so any way of closing other than the OK button, such as the title-bar
        /// close, reports Cancel.
        /// </summary>
        private InputDialogResults _result = InputDialogResults.Cancel;

        public InputDialog(string title, string prompt, string text)
        {
            InitializeComponent();
            Title = title;
            Prompt.Text = prompt;
            Input.Text = text;
        }

        /// <summary>
        /// Shows the dialog over the active window; the result tells whether OK was pressed.
        /// </summary>
        public static Tuple<string, InputDialogResults> GetInputFromDialog(string title, string prompt, string text)
        {
            var dialog = new InputDialog(title, prompt, text);
            // When several windows report active, the last one wins; when none is active, the
            // dialog has no owner.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.IsActive) dialog.Owner = window;
            }
            dialog.ShowDialog();
            // The text is returned whatever the result, so callers must check the result before
            // using it.
            return Tuple.Create(dialog.Input.Text, dialog._result);
        }

        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            _result = InputDialogResults.Ok;
            Close();
        }
    }
}
