/*
 * Shows installer messages either in the standard Windows Forms message box or in a form built at
 * run time when the caller wants auto-closing or links. ShowMessage picks the path.
 * DisplayMessageBoxWithLink stacks a label, one link label per link and a button row in a vertical
 * flow panel. GetResults maps the requested button set to the dialog results those buttons return.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace GalraNo.Api.Nexus.ServiceManager.Common.MessageBox
{
    /// <summary>
    /// Message boxes shown by the installer. A plain message uses the system message box; one that
    /// closes itself or lists links is shown by DisplayMessageBoxWithLink.
    /// </summary>
    public static class InstallerMessageBox
    {
        /// <summary>
        /// The timer interval is this span in whole milliseconds, 15000.
        /// </summary>
        private static readonly TimeSpan AutoCloseDelay = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Shows a message box
        /// </summary>
        /// <param name="text">The message to display</param>
        /// <param name="caption">The caption</param>
        /// <param name="buttons">The buttons to show</param>
        /// <param name="autoClose">When true, the message box will auto close 15 seconds after showing</param>
        /// <param name="hyperLinks">Hyperlink(s) shown under the message; clicking one opens it in the shell</param>
        public static DialogResult ShowMessage(string text, string caption = "",
            MessageBoxButtons buttons = MessageBoxButtons.OK,
            bool autoClose = false, List<string> hyperLinks = null)
        {
            // The system box is used only when it can do the whole job. With autoClose false and a
            // null or empty list the system box is shown; with autoClose true and no links the
            // custom form is shown.
            if (!autoClose && (hyperLinks == null || hyperLinks.Count == 0))
            {
                return System.Windows.Forms.MessageBox.Show(text, caption, buttons);
            }

            // A null list becomes an empty one, so the link loop needs no null check.
            return DisplayMessageBoxWithLink(text, caption, buttons, autoClose, hyperLinks ?? new List<string>());
        }

        /// <summary>
        /// A form with the message, one link per entry of hyperLinks and the requested buttons. An
        /// auto-closed form returns DialogResult.Cancel.
        /// </summary>
        private static DialogResult DisplayMessageBoxWithLink(string text, string caption, MessageBoxButtons buttons,
            bool autoClose, List<string> hyperLinks)
        {
            // The using declaration disposes the form, and with it its child controls, when the
            // method returns after ShowDialog ends.
            using var form = new Form
            {
                Text = caption,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                TopMost = true,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(12)
            };

            var layout = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = false
            };
            // A maximum width of 560 with height 0 makes the label wrap at 560 pixels and grow
            // downward without limit.
            layout.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(560, 0) });

            foreach (var hyperLink in hyperLinks)
            {
                var link = new LinkLabel { Text = hyperLink, AutoSize = true, MaximumSize = new Size(560, 0) };
                // Each foreach iteration has its own variable in C#, so each link's handler opens
                // that link's own text.
                link.LinkClicked += (sender, e) => Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = hyperLink });
                layout.Controls.Add(link);
            }

            var buttonPanel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.LeftToRight,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Anchor = AnchorStyles.Right
            };

            foreach (var result in GetResults(buttons))
            {
                // The caption is the enum name, such as "Yes". Clicking the button sets the form's
                // DialogResult, which closes the modal form and becomes ShowDialog's return value.
                var button = new Button { Text = result.ToString(), DialogResult = result };
                buttonPanel.Controls.Add(button);
                // Escape goes to the last Cancel or No button added. For YesNoCancel, No is set
                // first and then replaced by Cancel.
                if (result == DialogResult.Cancel || result == DialogResult.No)
                {
                    form.CancelButton = button;
                }
            }

            // Enter goes to the first button, such as OK or Yes. GetResults returns at least one
            // result in every case, so index 0 exists.
            form.AcceptButton = (IButtonControl)buttonPanel.Controls[0];
            layout.Controls.Add(buttonPanel);
            form.Controls.Add(layout);

            if (autoClose)
            {
                // This Windows Forms timer ticks on the message loop that ShowDialog runs, so
                // Close is called on the form's own thread.
                var timer = new Timer { Interval = (int)AutoCloseDelay.TotalMilliseconds };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    form.Close();
                };
                // Disposing on FormClosed releases the timer whether it fired or the user closed
                // the form first.
                form.FormClosed += (sender, e) => timer.Dispose();
                timer.Start();
            }

            return form.ShowDialog();
        }

        /// <summary>
        /// Buttons come back in the order the system message box shows them. Any value not listed,
        /// OK included, gets a single OK button.
        /// </summary>
        private static DialogResult[] GetResults(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel:
                    return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel:
                    return new[] { DialogResult.Retry, DialogResult.Cancel };
                case MessageBoxButtons.CancelTryContinue:
                    return new[] { DialogResult.Cancel, DialogResult.TryAgain, DialogResult.Continue };
                default:
                    return new[] { DialogResult.OK };
            }
        }
    }
}
