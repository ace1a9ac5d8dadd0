namespace CSharpRPA.UsbServer;

/// <summary>
/// The numeric "state" of a port in the device list; only Available means a usable port.
/// </summary>
public enum PortStatus
{
    Available = 1
}
