using System;
using System.Windows.Forms;

using Serilog;
using BrasaTec.Common.Extension;
using BrasaTec.Common.MessageBox;

namespace BrasaTec.Common
{
    /// <summary>
    /// BrasaTec Message Box
    /// </summary>
    public static class BrasaTecMessageBox
    {
        /// <summary>
        /// NoForm. Set to true to send a simple Console.WriteLine as the message box.
        /// </summary>
        public static bool NoForm = false;

        /// <summary>
        /// LastMessage. this difference between this and LogLibrary.Log... messages is that these messages are intended for the user, Log... messages are for the machine to uses
        /// </summary>
        public static string LastMessage = "";

        /// <summary>
        /// Displays a message box in front of all the windows.
        /// </summary>
        public static BrasaTecDialogResult Show(string text, string caption = "", BrasaTecMessageBoxButtons buttons = BrasaTecMessageBoxButtons.OK, BrasaTecMessageBoxIcon icon = BrasaTecMessageBoxIcon.None, BrasaTecMessageBoxDefaultButton defaultButton = BrasaTecMessageBoxDefaultButton.Button1)
        {
            Log.ForContext(typeof(BrasaTecMessageBox)).Debug("Showing message box with {Buttons} and {Icon}", buttons, icon);

            // Recorded before the NoForm check, so LastMessage holds the text even when it only
            // goes to the console.
            LastMessage = text; // this difference between this and LogLibrary.Log... messages is that these messages are intended for the user, Log... messages are for the machine to uses

            if (NoForm)
            {
                Console.WriteLine(text);
                // Console mode always answers Cancel, whatever buttons were asked for, so a caller
                // waiting for OK or Yes treats this as declined.
                return BrasaTecDialogResult.Cancel;
            }

            MessageBoxButtons realbuttons = buttons.ConvertEnumToEnum<BrasaTecMessageBoxButtons, MessageBoxButtons>();
            MessageBoxIcon realicon = icon.ConvertEnumToEnum<BrasaTecMessageBoxIcon, MessageBoxIcon>();
            MessageBoxDefaultButton realdefaultButton = defaultButton.ConvertEnumToEnum<BrasaTecMessageBoxDefaultButton, MessageBoxDefaultButton>();
            // MessageBoxOptions has no named member for this flag, hence the cast; it keeps the
            // box above other windows even without an owner form.
            const MessageBoxOptions options = (MessageBoxOptions)0x40000; // MB_TOPMOST

            return System.Windows.Forms.MessageBox.Show(text, caption, realbuttons, realicon, realdefaultButton, options).ConvertEnumToEnum<DialogResult, BrasaTecDialogResult>();
        } 

    } // Class
} // Namespace
