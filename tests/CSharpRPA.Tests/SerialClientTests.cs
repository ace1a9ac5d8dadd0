/*
 * Runs SerialClient against an echo device named by SERIAL_PORT. Connect gives non-null on success
 * and null for an unknown port. TryMessage returns the bytes that arrive within its wait, or null
 * if none do. SendCount and ReceiveCount add up bytes until ClearCount resets them.
 */
using System;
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

    [Fact]
    public void SerialClient_ExchangesBytesWithTheDeviceAndCountsThem()
    {
        var client = new SerialClient();
        Assert.NotNull(client.Connect(Port));
        try
        {
            // The first read expects the 4 bytes "AT\r\n" before any Send here, which makes
            // ReceiveCount 4.
            Assert.Equal("AT\r\n", Encoding.ASCII.GetString(client.TryMessage(2000)));
            Assert.Equal(4, client.ReceiveCount);

            client.Send(Encoding.ASCII, "READ TEMP\r\n");
            Assert.Equal("READ TEMP\r\n", Encoding.ASCII.GetString(client.TryMessage(3000)));
            // Offset 1 and count 2 send 0x42 and 0x43, which the device echoes as "BC".
            client.Send(new byte[] { 0x41, 0x42, 0x43, 0x44 }, 1, 2);
            Assert.Equal("BC", Encoding.ASCII.GetString(client.TryMessage(3000)));
            // Sent: 11 bytes of "READ TEMP\r\n" plus 2 gives 13. Received: 4 + 11 + 2 gives 17.
            Assert.Equal(13, client.SendCount);
            Assert.Equal(17, client.ReceiveCount);

            client.ClearCount();
            Assert.Equal(0, client.SendCount);
            Assert.Equal(0, client.ReceiveCount);
            // Nothing was sent, so nothing comes back and the 300 wait gives null.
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
