/*
 * Checks that MachineHelper.GetLocalIP returns a parseable IPv4 address, and that ToastHelper.Show
 * keeps its balloon open for the requested time and closes it afterward.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CSharpRPA.UI;
using Xunit;

namespace CSharpRPA.Tests;

public class MachineTests
{
    [Fact]
    public void GetLocalIP_GivesAnIPv4AddressOfThisHost()
    {
        string ip = MachineHelper.GetLocalIP();

        Assert.True(IPAddress.TryParse(ip, out IPAddress address), ip);
        Assert.Equal(AddressFamily.InterNetwork, address.AddressFamily);
    }

    [Fact]
    public void ToastShow_KeepsTheBalloonUpForTheDuration()
    {
        // Show blocks for its duration, so it runs on its own thread while this one polls.
        var show = new Thread(() => ToastHelper.Show("Flow", "Finished", 1));
        show.Start();
        // The balloon is an open form of its own while it is up; polled every 50 ms.
        int polledUp = 0;
        while (show.IsAlive)
        {
            if (Application.OpenForms.Count > 0) polledUp++;
            Thread.Sleep(50);
        }

        // 10 to 40 polls of 50 ms means the balloon was up for roughly 0.5 to 2 seconds. Afterward
        // no form may remain.
        Assert.InRange(polledUp, 10, 40);
        Assert.Empty(Application.OpenForms);
    }
}
