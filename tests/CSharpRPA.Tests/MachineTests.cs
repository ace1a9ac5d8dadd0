using System.Net;
using System.Net.Sockets;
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
    public void ToastShow_ShowsABalloonWithoutError()
    {
        ToastHelper.Show("Flow", "Finished", 1);
    }
}
