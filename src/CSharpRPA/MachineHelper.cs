/*
 * Finds this machine's address by resolving its own host name and returning the first IPv4 entry;
 * an empty string means none was found or the lookup failed, and a failure is logged rather than
 * thrown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace CSharpRPA;
public static class MachineHelper
{
    public static string GetLocalIP()
    {
        try
        {
            string hostName = Dns.GetHostName();
            IPHostEntry ipEntry = Dns.GetHostEntry(hostName);
            for (int i = 0; i < ipEntry.AddressList.Length; i++)
            {
                if (ipEntry.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    return ipEntry.AddressList[i].ToString();
                }
            }
            return "";
        }
        catch (Exception ex)
        {
            Helper.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - 获取IP出错了，详情：" + ex.Message);
            return "";
        }
    }
}
