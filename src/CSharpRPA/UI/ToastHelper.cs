using System;
using System.Threading;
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

        // Disposing the icon takes its balloon down, so it stays for the duration, with the
        // messages that draw the balloon handled meanwhile.
        var shownUntil = DateTime.Now.AddSeconds(duration);
        while (DateTime.Now < shownUntil)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        notifyIcon.Dispose();
    }
}
