using System.Windows.Forms;

namespace CSharpRPA.UI;

public static class ToastHelper
{
    public static void Show(string title, string message, int duration = 2)
    {
        var notifyIcon = new NotifyIcon();
        notifyIcon.Icon = System.Drawing.SystemIcons.WinLogo;
        notifyIcon.Visible = true;
        // duration is in seconds and ShowBalloonTip takes milliseconds, so 2 becomes 2000.
        notifyIcon.ShowBalloonTip(duration * 1000, title, message, ToolTipIcon.None);

        notifyIcon.Dispose();
    }
}
