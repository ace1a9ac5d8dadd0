/*
 * Drives a USB server through an HTTP API on localhost port 7001, and for sxmh16mr presses through
 * the server's own address. The constructor picks endpoint URLs from the device type; each public
 * call maps the port name, builds a body matching that type and hands it to PostRequest, which
 * posts JSON, retries, and for connects checks the device list. An sxmh16mr press instead logs in,
 * clicks with the returned token and cookie through ServerRequest, then logs out, in that order.
 * Credentials and query flags come from static fields of UsbServerBase shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

public class UsbClient : UsbServerBase
{
    /// <summary>
    /// Each client keeps the URLs of its own deviceType; an unknown deviceType leaves them as
    /// they are here.
    /// </summary>
    private string URL_CONNECT_REQUEST = "";
    /// <summary>
    /// Static, so one power URL is shared by all instances and no device type changes it.
    /// </summary>
    private static string URL_POWER_REQUEST = "http://localhost:7001/usbapi/usbpower";
    /// <summary>
    /// Default click URL; only sxmh16mr replaces it.
    /// </summary>
    private string URL_CLICK_REQUEST = "http://localhost:7001/usbapi/hammer/click";
    private string URL_GET_DEVICE_LIST = "";

    public string DeviceType { get; set; }
    public string USB_SERVER_IP { get; set; }
    public string USB_SERVER_PORT { get; set; }
    public string USB_WEB_PORT { get; set; }
    public bool UseHammer { get; set; }
    /// <summary>
    /// Total attempts, not extra ones: the retry loops always make at least one attempt, and a
    /// value of 3 allows three.
    /// </summary>
    public int RetryCount { get; set; } = 1;

    /// <summary>
    /// Numeric sxmh16mr ports map by 1-based position, so "3" becomes "B5-1-3" and "5" becomes
    /// "B7-1-1", while a number outside the list is sent as it is; reordering changes both that
    /// mapping and the pwr_N numbers.
    /// </summary>
    public static List<string> PortNameList = new List<string>() {
            "B5-1-1", "B5-1-2", "B5-1-3", "B5-1-4",
            "B7-1-1", "B7-1-2", "B7-1-3","B7-1-4",
            "B1-1-1", "B1-1-2", "B1-1-3","B1-1-4",
            "B2-1-1", "B2-1-2", "B2-1-3","B2-1-4"
        };

    public UsbClient(string deviceType, bool useHammer, string usbServerIP, string usbServerPort, string usbWebPort, int retryCount = 1)
    {
        DeviceType = deviceType;
        RetryCount = retryCount;
        USB_SERVER_IP = usbServerIP;
        USB_SERVER_PORT = usbServerPort;
        USB_WEB_PORT = usbWebPort;
        UseHammer = useHammer;

        switch (deviceType)
        {
            case "sxmh16":
            case "sxmh24":
                // For example sxmh16 with useHammer gives .../usbapi/hammer/connect, and without
                // it .../usbapi/sync/connect.
                URL_CONNECT_REQUEST = "http://localhost:7001/usbapi/" + (useHammer ? "hammer" : "sync") + "/connect";
                URL_GET_DEVICE_LIST = "http://localhost:7001/usbapi/getDeviceList";
                break;
            case "sxmh52":
                // sxmh52 puts the hammer segment before connect52 and lists devices through
                // start_check instead of getDeviceList.
                URL_CONNECT_REQUEST = "http://localhost:7001/usbapi" + (useHammer ? "/hammer" : "") + "/connect52";
                URL_GET_DEVICE_LIST = "http://localhost:7001/usbapi/start_check";
                break;
            case "sxmh16mr":
                URL_CONNECT_REQUEST = "http://localhost:7001/usbapi/sync/connect";
                URL_GET_DEVICE_LIST = "http://localhost:7001/usbapi/getDeviceList";
                // Presses go straight to the USB server's address, not localhost.
                URL_CLICK_REQUEST = "http://" + usbServerIP + "/usbapi/hammer/click";
                break;
        }
    }

    #region 公共方法
    public UsbResponse ConnectPort(string port)
    {
        port = ConvertPortName(port);
        UsbServerRequest request;
        // sxmh52 always names the fixed port B3-1 and sends the mapped port as usb52_port; other
        // types send the port itself as usb_port_number.
        if (DeviceType == "sxmh52")
        {
            request = new UsbServer52ConnectRequest { UsbServerIP = USB_SERVER_IP, UsbServerPort = USB_SERVER_PORT, UsbWebPort = USB_WEB_PORT, UsbPortNumber = "B3-1", UsbPortConnected = 1, Usb52Port = port };
        }
        else
        {
            request = new UsbServerNon52ConnectRequest { UsbServerIP = USB_SERVER_IP, UsbServerPort = USB_SERVER_PORT, UsbWebPort = USB_WEB_PORT, UsbPortNumber = port, UsbPortConnected = 1 };
        }

        // This operation text is also what makes PostRequest run its after-connect device check,
        // so it must stay equal to the string tested there.
        return PostRequest(request, URL_CONNECT_REQUEST, "连接端口", port);
    }

    public UsbResponse DisconnectPort(string port)
    {
        port = ConvertPortName(port);
        UsbServerRequest request;
        if (DeviceType == "sxmh52")
        {
            // Same body as ConnectPort with usb_port_connected set to -1, which marks a
            // disconnect.
            request = new UsbServer52ConnectRequest { UsbServerIP = USB_SERVER_IP, UsbServerPort = USB_SERVER_PORT, UsbWebPort = USB_WEB_PORT, UsbPortNumber = "B3-1", UsbPortConnected = -1, Usb52Port = port };
        }
        else
        {
            request = new UsbServerNon52ConnectRequest { UsbServerIP = USB_SERVER_IP, UsbServerPort = USB_SERVER_PORT, UsbWebPort = USB_WEB_PORT, UsbPortNumber = port, UsbPortConnected = -1 };
        }

        return PostRequest(request, URL_CONNECT_REQUEST, "断开连接", port);
    }

    public UsbResponse SetPowerOn(string port)
    {
        port = ConvertPortName(port);
        // Power requests use one body for every device type: 1 switches the port on, and -1 in
        // SetPowerOff switches it off.
        var request = new UsbServerPowerRequest { UsbServerIP = USB_SERVER_IP, UsbWebPort = USB_WEB_PORT, UsbPortNumber = port, Power = 1 };

        return PostRequest(request, URL_POWER_REQUEST, "上电", port);
    }

    public UsbResponse SetPowerOff(string port)
    {
        port = ConvertPortName(port);
        var request = new UsbServerPowerRequest { UsbServerIP = USB_SERVER_IP, UsbWebPort = USB_WEB_PORT, UsbPortNumber = port, Power = -1 };

        return PostRequest(request, URL_POWER_REQUEST, "断电", port);
    }

    public UsbResponse HammerClick(string port)
    {
        port = ConvertPortName(port);
        if (DeviceType == "sxmh16mr")
        {
            // The index comes from the mapped name, so "3" or "B5-1-3" both give index 2 and the
            // body names pwr_3.
            int idx = PortNameList.IndexOf(port);
            // When login fails, no click or logout is sent, and the login's message comes back.
            var loginRes = Login();
            if (!loginRes.IsSuccess)
            {
                return new UsbResponse() { Code = "-1", Message = loginRes.Message };
            }
            // Web port 80 is fixed here in place of USB_WEB_PORT, and the token from the login
            // goes in the body.
            var request = new USHammerRequest { Token = loginRes.Token, UsbServerIP = USB_SERVER_IP, UsbWebPort = "80", UsbServerPort = USB_SERVER_PORT, UsbPortNumber = $"pwr_{idx + 1}" };
            var clickResponse = ServerRequest(request, URL_CLICK_REQUEST, "按压", port, loginRes.Cookie);

            // Logout runs whatever the click returned, with the same cookie, and its own failure
            // does not change the result.
            Logout(loginRes.Cookie);

            return clickResponse;
        }
        else
        {
            var request = new UsbServerHammerRequest { UsbServerIP = USB_SERVER_IP, UsbWebPort = USB_WEB_PORT, UsbServerPort = USB_SERVER_PORT, UsbPortNumber = port };
            return PostRequest(request, URL_CLICK_REQUEST, "按压", port);
        }
    }


    #endregion

    /// <summary>
    /// Lists devices through the URL the device type chose; with no port given, the log shows N/A.
    /// </summary>
    public UsbResponse GetDeviceList()
    {
        var request = new GetDeviceListRequest { UsbServerIP = USB_SERVER_IP, UsbWebPort = USB_WEB_PORT };
        return PostRequest(request, URL_GET_DEVICE_LIST, "盘点设备列表");
    }

    #region 私有方法

    /// <summary>
    /// 端口名称转换，用于多路mh16
    /// </summary>
    /// <param name="port"></param>
    /// <returns></returns>
    private string ConvertPortName(string port)
    {
        //若="sxmh16mr", 且port为数字，则需要进行转换
        if (DeviceType == "sxmh16mr" && int.TryParse(port, out var portNumber) && portNumber >= 1 && portNumber <= PortNameList.Count)
        {
            port = PortNameList[portNumber - 1];
        }
        return port;
    }

    /// <summary>
    /// Posts data as JSON to url and returns the parsed reply, or a code -1 failure built from an
    /// exception. A reply counts as success only when its code is "0"; a failed reply or an
    /// exception leads to another attempt until RetryCount attempts are used, except that a refused
    /// connection stops at once.
    /// </summary>
    private UsbResponse PostRequest(object data, string url, string operation, string port = null)
    {
        var retryCount = 0;
        UsbResponse result = null;
        string httpsQuery = string.Empty;
        // Every type except sxmh52 gets the apionly flag, plus https=1 when USE_HTTPS is "1":
        // .../getDeviceList becomes .../getDeviceList?apionly=0, and a URL already holding a query
        // gets &apionly=0 instead.
        if (DeviceType != "sxmh52")
        {
            if (USE_HTTPS == "1")
            {
                httpsQuery = "&https=1";
            }
            if (url.Contains("?"))
            {
                url = $"{url}&apionly={API_ONLY}{httpsQuery}";
            }
            else
            {
                url = $"{url}?apionly={API_ONLY}{httpsQuery}";
            }
        }
        Helper.WriteLine(url);
        Helper.WriteLine($"开始【{operation}】（{USB_SERVER_IP}:{USB_SERVER_PORT}，端口: {port ?? "N/A"}）");

        // With RetryCount 3, attempts run at retryCount 0, 1 and 2, and the loop stops after the
        // first success or the third failure.
        while (result == null || (!result.IsSuccess && retryCount < RetryCount))
        {
            result = null;
            try
            {
                using (HttpClient client = CreateHttpClient())
                {
                    string json = JsonConvert.SerializeObject(data);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    // The body is read and parsed whatever the HTTP status; only its code field
                    // decides success.
                    string responseContent = client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
                    result = JsonConvert.DeserializeObject<UsbResponse>(responseContent);
                    // The URL and body are kept on the response so a caller can see what was sent.
                    result.StackMessage.Add("request： " + url);
                    result.StackMessage.Add("Body： " + json);
                    if (result.IsSuccess)
                    {
                        // 检查端口是否为连接状态
                        if (operation == "连接端口" && DeviceType != "sxmh52")
                        {
                            // After a reported connect, waits three seconds and then requires a
                            // device whose port starts with the requested name and whose status is
                            // Available; if there is none, the code becomes -1 so the loop
                            // connects again. If the list call itself fails, the connect stays
                            // successful.
                            Thread.Sleep(3000);
                            // A fresh client with one attempt is used so the check does not
                            // multiply retries.
                            var res = new UsbClient(DeviceType, UseHammer, USB_SERVER_IP, USB_SERVER_PORT, USB_WEB_PORT, 1)
                            .GetDeviceList();
                            if (res.IsSuccess)
                            {
                                var device = res.DeviecList?.FirstOrDefault(d => d.Port.StartsWith(port) && d.Status == PortStatus.Available);
                                if (device == null)
                                {
                                    Helper.WriteLine("连接端口API返回成功，但是实际是不可用状态，将重新连接...");
                                    result.Code = "-1";
                                }
                            }
                        }

                        if (result.IsSuccess)
                        {
                            Helper.WriteLine($"结束【{operation}】，请求成功（{USB_SERVER_IP}:{USB_SERVER_PORT}，端口: {port ?? "N/A"}）");
                        }
                    }
                    else
                    {
                        // Failed replies pause two seconds here, before the retry pause below, so
                        // a failed reply can wait up to four seconds before the next attempt.
                        Thread.Sleep(2000);
                        Helper.WriteLine($"结束【{operation}】，请求失败（{USB_SERVER_IP}:{USB_SERVER_PORT}，端口: {port ?? "N/A"}）：{result.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Waiting on .Result wraps failures in AggregateException, so the inner
                // exception's message is used when there is one.
                result = new UsbResponse() { Code = "-1", Message = "[ERROR]" + (ex.InnerException ?? ex).Message };
                // A refused connection to the local API ends all attempts at once, with a message
                // pointing to the automation client.
                if (ex.GetBaseException()?.InnerException is System.Net.WebException webException && webException.Status == System.Net.WebExceptionStatus.ConnectFailure)
                {
                    result.Message = "请检查【RPA流程自动化客户端】是否开启并正常工作";
                    Helper.WriteLine(result.Message);
                    break;
                }
            }

            // From the second attempt on, the message records the attempt: success replaces it
            // with the retry summary, while failure appends the attempt number and pauses two
            // seconds unless no attempt is left. With RetryCount 3, the pause follows attempt 2
            // but not attempt 3.
            if (retryCount > 0)
            {
                if (result.IsSuccess) result.Message = $"重试{RetryCount}次，第{retryCount + 1}次{(result.IsSuccess ? "成功" : "失败")}";
                else
                {
                    result.Message += $"【重试次数：{retryCount + 1}】";
                    if (retryCount < RetryCount - 1) Thread.Sleep(2000);
                }
            }
            retryCount++;
        }

        return result;
    }


    /// <summary>
    /// Logs in to the USB server with the shared UserName and Password and returns its reply, with
    /// Cookie set from the Set-Cookie header on success. Statuses 2 to 5 end at once with a fixed
    /// message; other failed statuses and exceptions are tried again up to RetryCount attempts.
    /// </summary>
    private UserResponse Login()
    {
        var retryCount = 0;
        UserResponse result = null;
        string url = "http://" + USB_SERVER_IP + "/user_authorize/login";
        var user = new
        {
            username = UserName,
            password = Password
        };

        while (result == null || (!result.IsSuccess && retryCount < RetryCount))
        {
            result = null;
            try
            {
                var httpClientHandler = new HttpClientHandler();
                httpClientHandler.UseCookies = true;

                using (HttpClient client = new HttpClient(httpClientHandler))
                {
                    client.Timeout = TimeSpan.FromSeconds(45);
                    string json = JsonConvert.SerializeObject(user);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    var response = client.PostAsync(url, content).Result;

                    var sessionId = string.Empty;

                    // When several Set-Cookie values come back, each overwrites the one before, so
                    // only the final one is kept.
                    if (response.Headers.TryGetValues("Set-Cookie", out var cookieItem))
                    {
                        foreach (var c in cookieItem)
                        {
                            sessionId = c;
                        }
                    }

                    var loginResponse = response.Content.ReadAsStringAsync().Result;
                    result = JsonConvert.DeserializeObject<UserResponse>(loginResponse);
                    if (result.IsSuccess)
                    {
                        result.Cookie = sessionId;
                        return result;
                    }
                    else
                    {
                        if (result.Status == 2)//登陆参数错误
                        {
                            result.Message = "USB Server 登陆参数错误";
                            break;
                        }
                        if (result.Status == 3)//账号未注册
                        {
                            result.Message = "账号未注册";
                            break;
                        }
                        if (result.Status == 4)//该账号无匹配角色
                        {
                            result.Message = "非法用户,该账号无匹配角色";
                            break;
                        }
                        if (result.Status == 5)//密码错误
                        {
                            result.Message = "USB Server 登陆失败，密码错误";
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Any exception, including a timeout after 45 seconds, becomes status -1 and
                // counts as one failed attempt.
                result = new UserResponse() { Status = -1, Message = "[ERROR]服务异常，登陆失败" };
            }
            retryCount++;
        }

        return result;
    }

    /// <summary>
    /// Best effort: errors are logged and never thrown.
    /// </summary>
    private void Logout(string cookie)
    {
        string url = "http://" + USB_SERVER_IP + "/user_authorize/logout";
        try
        {
            var httpClientHandler = new HttpClientHandler();
            // Automatic cookie handling is off so the Cookie header added by hand carries the
            // session; only the part before the first semicolon, the name=value pair, goes into
            // it.
            httpClientHandler.UseCookies = false;

            var message = new HttpRequestMessage(HttpMethod.Post, url);
            message.Headers.Add("Cookie", cookie.Split(';').First());

            using (HttpClient client = new HttpClient(httpClientHandler))
            {
                client.Timeout = TimeSpan.FromSeconds(45);

                var response = client.SendAsync(message).Result;

                response.EnsureSuccessStatusCode();
            }
        }
        catch (Exception ex)
        {
            Helper.WriteLine("注销失败");
            Console.WriteLine(ex);
        }
    }

    /// <summary>
    /// Posts data to url with the session cookie and retries as PostRequest does, but adds no query
    /// flags and runs no after-connect check. A non-success HTTP status becomes a code -1 failure
    /// with the status and body as its message, and a refused connection stops at once with a hint
    /// to check the USB server settings.
    /// </summary>
    private UsbResponse ServerRequest(object data, string url, string operation, string port = null, string cookieValue = null)
    {
        var retryCount = 0;
        UsbResponse result = null;

        Helper.WriteLine($"开始【{operation}】（{USB_SERVER_IP}:{USB_SERVER_PORT}，端口: {port ?? "N/A"}）");

        while (result == null || (!result.IsSuccess && retryCount < RetryCount))
        {
            result = null;
            try
            {
                var httpClientHandler = new HttpClientHandler();
                httpClientHandler.UseCookies = false;

                using (HttpClient client = new HttpClient(httpClientHandler))
                {
                    client.Timeout = TimeSpan.FromSeconds(45);
                    string json = JsonConvert.SerializeObject(data);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");


                    var message = new HttpRequestMessage(HttpMethod.Post, url);
                    message.Headers.Add("Cookie", cookieValue.Split(';').First());
                    message.Content = content;

                    var response = client.SendAsync(message).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = response.Content.ReadAsStringAsync().Result;
                        result = JsonConvert.DeserializeObject<UsbResponse>(responseContent);
                        result.StackMessage.Add("request： " + url);
                        result.StackMessage.Add("Body： " + json);
                        if (result.IsSuccess)
                        {
                            Helper.WriteLine($"结束【{operation}】，请求成功（{USB_SERVER_IP}:{USB_SERVER_PORT}，端口: {port ?? "N/A"}）");

                        }
                        else
                        {
                            Thread.Sleep(2000);
                            Helper.WriteLine($"结束【{operation}】，请求失败（{USB_SERVER_IP}:{USB_SERVER_PORT}，端口: {port ?? "N/A"}）：{result.Message}");
                        }
                    }
                    else
                    {
                        var status = response.StatusCode;
                        var reason = response.Content.ReadAsStringAsync().Result;

                        Helper.WriteLine(reason);
                        Helper.WriteLine($"结束【{operation}】，请求失败（{USB_SERVER_IP}:{USB_SERVER_PORT}，端口: {port ?? "N/A"}）：[{status}]" + reason);
                        result = new UsbResponse() { Code = "-1", Message = $"[{status}]" + reason };
                    }
                }
            }
            catch (Exception ex)
            {
                result = new UsbResponse() { Code = "-1", Message = "[ERROR]" + (ex.InnerException ?? ex).Message };
                if (ex.GetBaseException()?.InnerException is System.Net.WebException webException && webException.Status == System.Net.WebExceptionStatus.ConnectFailure)
                {
                    result.Message = "请检查USBServer配置是否正确";
                    Helper.WriteLine(result.Message);
                    break;
                }
            }

            if (retryCount > 0)
            {
                if (result != null && result.IsSuccess) result.Message = $"重试{RetryCount}次，第{retryCount + 1}次{(result.IsSuccess ? "成功" : "失败")}";
                else
                {
                    result.Message += $"【重试次数：{retryCount + 1}】";
                    if (retryCount < RetryCount - 1) Thread.Sleep(2000);
                }
            }
            retryCount++;
        }

        return result;
    }
    #endregion


}
