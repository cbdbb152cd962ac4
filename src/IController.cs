/*
 * Callbacks from the command executor to the UI: abort flag, overall and per-command progress,
 * completion signal, title, refresh and modal popups.
 */
using System.Windows.Forms;

namespace OSLoader
{
    public interface IController
    {
        bool IsAbortRequested();
        void RequestAbort();
        void ResetAbortRequest();
        void SetOverallProgress(int nPercent, object clsUserState);
        void SetCommandProgress(int nPercent, object clsUserState = null);
        void SignalDone();
        void SetTitle(string strTitle);
        void UpdateUI();

        DialogResult PopupMessage(string strMessage, string strUrl, MessageBoxButtons eButtons);
        string GenericPopup(string strTitle, string[] astrButtons);
    }
}
