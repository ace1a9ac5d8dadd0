/*
 * Static settings shared by every client, so changing one changes it for all; CreateHttpClient
 * returns a client with a 60-second timeout that the caller disposes.
 */
using System;
using System.Net.Http;

namespace CSharpRPA.UsbServer;

public class UsbServerBase
{
    public static string API_ONLY = "0";
    public static string USE_HTTPS = "0";
    public static string UserName = "admin";
    public static string Password = "<password>";

    protected HttpClient CreateHttpClient()
    {
        HttpClient client = new HttpClient();
        client.Timeout = TimeSpan.FromSeconds(60);
        return client;
    }
}
