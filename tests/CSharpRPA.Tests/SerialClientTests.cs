using System;
using System.Collections.Generic;
using System.Text;
using CSharpRPA.SerialHelpers;
using Xunit;

namespace CSharpRPA.Tests;

/// <summary>
/// SerialClient against the run's serial device, which echoes what it receives.
/// </summary>
public class SerialClientTests
{
    private static readonly string Port = Environment.GetEnvironmentVariable("SERIAL_PORT");

    /// <summary>
    /// Collects messages for up to five seconds. TryMessage may give null early when an earlier
    /// signal is left over, so one null does not end the wait.
    /// </summary>
    private static string Receive(SerialClient client, int count)
    {
        var received = new List<byte>();
        DateTime end = DateTime.Now.AddSeconds(5);
        while (received.Count < count && DateTime.Now < end)
        {
            received.AddRange(client.TryMessage(500) ?? new byte[0]);
        }
        return Encoding.ASCII.GetString(received.ToArray());
    }

    [Fact]
    public void SerialClient_ExchangesBytesWithTheDeviceAndCountsThem()
    {
        var client = new SerialClient();
        Assert.NotNull(client.Connect(Port));
        try
        {
            Assert.Equal("AT\r\n", Receive(client, 4));
            Assert.Equal(4, client.ReceiveCount);

            client.Send(Encoding.ASCII, "ping");
            client.Send(new byte[] { 0x41, 0x42, 0x43, 0x44 }, 1, 2);
            Assert.Equal(6, client.SendCount);
            Assert.Equal("pingBC", Receive(client, 6));
            Assert.Equal(10, client.ReceiveCount);

            client.ClearCount();
            Assert.Equal(0, client.SendCount);
            Assert.Equal(0, client.ReceiveCount);
            Assert.Null(client.TryMessage(300));
        }
        finally
        {
            client.Close();
        }
    }

    [Fact]
    public void Connect_PortThatIsNotListedGivesNull()
    {
        Assert.Null(new SerialClient().Connect("/dev/ttyUSB-none"));
    }
}
