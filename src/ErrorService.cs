using System;
using System.Windows.Forms;
using Obvivia.Interfaces.ErrorLog;

namespace Obvivia.Reseller.SOLVATEC
{
    public class ErrorService
    {
        #region Static property Members

        private static Control frmMessageOwner;
        public static Control MessageFormOwner
        {
            get { return frmMessageOwner; }
            set { frmMessageOwner = value; }
        }
        public static void Show(Exception ex)
        {
            ErrorLog.Show(ex);
        }

        public static void ShowTrace(Exception ex)
        {
            ErrorLog.ShowTrace(ex);
        }

        public static void Log(Exception ex)
        {
            ErrorLog.Log(ex);
        }

        public static void Log(string Message)
        {
            ErrorLog.Log(Message);
        }

        /// <summary>
        /// Data is handed on as the params array, so ErrorLog decides how the values are merged
        /// into Message.
        /// </summary>
        public static void Log(string Message, params object[] Data)
        {
            ErrorLog.Log(Message, Data);
        }

        public static void TraceWrite(string sLocation, string sMsg, params object[] args)
        {
            ErrorLog.TraceWrite(sLocation, sMsg, args);
        }

        public static void TraceWrite(string sLocation, string sMsg)
        {
            ErrorLog.TraceWrite(sLocation, sMsg);
        }

        public static void CriticalMessage(string Prompt)
        {
            FormMessage frmMsg = new FormMessage();
            frmMsg.TopMost = true;
            frmMsg.ShowMessage(Prompt);
        }

        public static void TODO(string Prompt)
        {
            Prompt = "TODO: " + Prompt;
            FormMessage frmMsg = new FormMessage();
            frmMsg.ShowMessage(Prompt);
        }

        public static void Message(string Prompt)
        {
            FormMessage frmMsg = new FormMessage();
            frmMsg.ShowMessage(Prompt);
        }

        /// <summary>
        /// The caller tells from the returned DialogResult whether the user chose cancel; the other
        /// message overloads discard the result.
        /// </summary>
        public static DialogResult Message(string Prompt, bool ShowCancel)
        {
            FormMessage frmMsg = new FormMessage();
            return frmMsg.ShowMessage(Prompt, ShowCancel);
        }

        #endregion
    }
}
