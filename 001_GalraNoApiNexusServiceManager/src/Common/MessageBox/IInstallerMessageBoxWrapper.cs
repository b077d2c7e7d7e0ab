using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;

namespace GalraNo.Api.Nexus.ServiceManager.Common.MessageBox
{
    /// <summary>
    /// Interface for wrapper of message box
    /// </summary>
    public interface IInstallerMessageBoxWrapper
    {
        /// <summary>
        /// Shows a message box
        /// </summary>
        /// <param name="text">The message to display</param>
        /// <param name="caption">The caption</param>
        /// <param name="buttons">The buttons to show</param>
        /// <param name="autoClose">When true, the message box will auto close 15 seconds after showing</param>
        /// <param name="hyperLinks">When hyperlink(s) are provided, this method directs the MessageBox and its hyperlink(s) to DisplayMessageBoxWithLink() where it is then handled</param>
        DialogResult ShowMessage(string text, string caption = "",
            MessageBoxButtons buttons = MessageBoxButtons.OK,
            bool autoClose = false, List<string> hyperLinks = default);
    }
}
