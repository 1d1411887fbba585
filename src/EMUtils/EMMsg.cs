using System.Windows.Forms;
using EMLoggerOp;

namespace EMUtils
{
    public class EMMsg
    {
        /// <summary>
        ///base method of show message box
        /// </summary>
        /// <param name="msg">the string will be shown</param>
        /// <param name="caption"> the caption will be shown in the message box</param>
        /// <param name="icon">icon in the message box</param>
        /// <param name="buttons">the button will be shown in the message box</param>
        /// <returns>objDlgRst</returns>
        public static DialogResult Show(string msg, string caption, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            DialogResult objDlgRst;
            objDlgRst = MessageBox.Show(msg, caption, buttons, icon, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            return objDlgRst;
        }
        /// <summary>
        /// Shows a normal box owned by the active window, without the desktop-only option.
        /// </summary>
        public static DialogResult ShowNormalMsg(string msg, string caption, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            DialogResult objDlgRst;
            objDlgRst = MessageBox.Show(msg, caption, buttons, icon, MessageBoxDefaultButton.Button1);
            return objDlgRst;
        }
        public static DialogResult ShowError(string msg, string caption = "Error")
        {
            return Show(msg, caption, MessageBoxIcon.Error, MessageBoxButtons.OK);
        }
        /// <summary>
        /// bServiceMsg picks the desktop-only style (true) or the normal owned box (false).
        /// </summary>
        public static DialogResult ShowWarning(string msg, string caption = "Warning", bool bServiceMsg = true)
        {
            if (bServiceMsg)
            {
                return Show(msg, caption, MessageBoxIcon.Warning, MessageBoxButtons.OK);
            }
            else
            {
                return ShowNormalMsg(msg, caption, MessageBoxIcon.Warning, MessageBoxButtons.OK);
            }
        }
        public static DialogResult ShowInformation(string msg, string caption = "Information")
        {
            return Show(msg, caption, MessageBoxIcon.Information, MessageBoxButtons.OK);
        }
        /// <summary>
        /// Returns DialogResult.Yes or No. The default caption is "Information", not "Question".
        /// </summary>
        public static DialogResult ShowQuestion(string msg, string caption = "Information")
        {
            return Show(msg, caption, MessageBoxIcon.Question, MessageBoxButtons.YesNo);
        }
    }
}
