/*
 * Sends notification messages to group-chat webhooks, picking the target service once, at
 * construction, from the configured URL. Each public Send method funnels into SendMessage, which
 * dispatches on WebhookType to a per-service builder. The builder shapes an anonymous object,
 * serializes it to JSON and hands it to Post. File and card messages first upload the file through
 * a separate upload call and embed the returned media id. Every HTTP call blocks on its result,
 * and signing, keyword prefixes and mention lists all read the shared Config.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;

namespace Webhook.Toolkit
{
    public class WebhookService
    {
        /// <summary>
        /// webhook类型
        /// </summary>
        public WebhookType WebhookType { get; set; } = WebhookType.UnKnown;

        /// <summary>
        /// 推送消息时要设置的参数
        /// </summary>
        public WebhookConfig Config { get; set; } = new WebhookConfig();

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="config">webhook的地址包含key/access_token和其他webhook需要设置的参数</param>
        public WebhookService(WebhookConfig config)
        {
            // The whole config object is taken as given, so Config.Url must be non-null here or
            // IdentifyType throws on ToUpper.
            Config = config;
            // Detection runs only in the constructors, so changing Config.Url afterwards keeps the
            // old WebhookType.
            IdentifyType();
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="url">webhook的地址包含key/access_token和其他webhook需要设置的参数</param>
        public WebhookService(string url)
        {
            // The URL goes into the default WebhookConfig created by the property initializer,
            // leaving every other setting at its default.
            Config.Url = url;
            IdentifyType();
        }

        /// <summary>
        /// 自动识别类型
        /// </summary>
        private void IdentifyType()
        {
            // The match is a case-insensitive substring test tried in order DINGTALK, WEIXIN,
            // FEISHU, so the first hit wins. A URL matching none leaves the type at UnKnown.
            if (Config.Url.ToUpper().Contains("DINGTALK"))
            {
                this.WebhookType = WebhookType.DingDing;

            }
            else if (Config.Url.ToUpper().Contains("WEIXIN"))
            {
                this.WebhookType = WebhookType.WXWork;

            }
            else if (Config.Url.ToUpper().Contains("FEISHU"))
            {
                this.WebhookType = WebhookType.Feishu;
            }
        }


        /// <summary>
        /// Text goes out with no title and no file path.
        /// </summary>
        public WebhookResponse SendText(string content)
        {
            return SendMessage(content, messageType: MessageType.TEXT);
        }

        /// <summary>
        /// The title is optional. A null title still reaches the DingDing markdown body, where it
        /// is concatenated as an empty string.
        /// </summary>
        public WebhookResponse SendMarkdown(string content, string title = null)
        {
            return SendMessage(content, title, MessageType.MARKDOWN);
        }

        /// <summary>
        /// The path travels in the content argument, which is where the per-service builders read
        /// it for FILE messages.
        /// </summary>
        public WebhookResponse SendFile(string filePath)
        {
            return SendMessage(filePath, messageType: MessageType.FILE);
        }

        public WebhookResponse SendCard(string title, string content, string filePath)
        {
            // Only the DingDing and WXWork builders receive filePath; the Feishu builder takes
            // content, title and type alone.
            return SendMessage(content, title, MessageType.RICH, filePath: filePath);
        }

        private WebhookResponse SendMessage(string content,
            string title = null,
            MessageType messageType = MessageType.TEXT,
            string filePath = "")
        {
            WebhookResponse response = null;

            // For WebhookType.UnKnown no branch runs and the method returns null rather than an
            // error response, so callers must check for null.
            switch (WebhookType)
            {
                case WebhookType.DingDing:

                    response = SendDingMessage(content, title, messageType, filePath);

                    break;
                case WebhookType.WXWork:

                    // The WXWork builder takes messageType before title, unlike the DingDing
                    // builder.
                    response = SendWXWorkMessage(content, messageType, title, filePath);

                    break;
                case WebhookType.Feishu:

                    response = SendFeishuMessage(content, title, messageType);

                    break;
                default:
                    break;
            }

            return response;
        }

        private WebhookResponse SendDingMessage(string content,
            string title,
            MessageType messageType,
            string filePath)
        {
            // A local copy is used so that the signature parameters are appended per call and
            // never accumulate in Config.Url.
            var url = Config.Url;

            if (!string.IsNullOrEmpty(Config.Sign))
            {
                // ToUTC returns milliseconds since the Unix epoch in UTC.
                var serverTimeStamp = ToUTC(DateTime.Now);

                var stringToSign = serverTimeStamp + "\n" + Config.Sign;

                // The HMAC-SHA256 key is the secret itself, and the signed text is the timestamp,
                // a newline, then the secret.
                var signData = GetHmac(stringToSign, Config.Sign);

                var sign = Convert.ToBase64String(signData);

                // This appends with '&', so the configured URL must already carry a query string.
                // The timestamp is in milliseconds, and the same value is both signed and sent.
                // The Base64 sign is URL-encoded, since a '+' in a query string reads as a space.
                url += $"&timestamp={serverTimeStamp}&sign={System.Web.HttpUtility.UrlEncode(sign)}";
            }

            // The keyword is prefixed with a single space when present. Example: Keyword "alert"
            // and content "disk full" give "alert disk full", while an empty keyword leaves "disk
            // full".
            var replyContent = $@"{Config.Keyword}{(string.IsNullOrEmpty(Config.Keyword) ? "" : " ")}{content}";

            // A null Mobile becomes "", which Split turns into a one-element list holding an empty
            // string. Commas separate several numbers.
            var at = new { atMobiles = (Config.Mobile ?? "").Split(',').ToList(), isAtAll = Config.AtAll };

            dynamic message = null;

            switch (messageType)
            {
                case MessageType.TEXT:
                    // Text messages carry the keyword-prefixed content and the shared mention
                    // block.
                    message = new { msgtype = "text", text = new { content = replyContent }, at = at };
                    break;
                case MessageType.MARKDOWN:
                    message = new
                    {
                        msgtype = "markdown",
                        markdown = new
                        {
                            title = $"{Config.Keyword}{(string.IsNullOrEmpty(Config.Keyword) ? "" : " ")}{title}",
                            text = title + "  \n " + content
                        },
                        at = at
                    };
                    break;
                case MessageType.FILE:

                    // For FILE messages, content holds the file path, and the extension is
                    // compared upper-cased, so ".png" and ".PNG" both pass. A path with no
                    // extension yields "" and is rejected.
                    string ext = Path.GetExtension(content);
                    //钉钉文件消息仅支持图片，思路：先获取AccessToken然后上传文件获取Media_Id，使用@链接的形式发送文件
                    var acceptFile = new List<string>()
                        {
                            ".PNG",
                            ".JPG",
                            ".JPEG",
                        };

                    if (acceptFile.Contains(ext.ToUpper()))
                    {

                        // The token comes from the app credentials in Config. It is null when they
                        // are missing or the token request fails.
                        var token = GetDingToken();
                        if (!string.IsNullOrEmpty(token))
                        {
                            // UploadDingFile throws on a missing file or a nonzero upload code.
                            // Nothing here catches that, so the exception reaches the caller.
                            var mediaId = UploadDingFile(token, content);

                           
                            var imageMarkdown = $@" 。。![]({mediaId})";

                             // The image is resent as a markdown message through a recursive call
                             // titled with the file name without extension. That call signs again
                             // with a fresh timestamp.
                             return SendDingMessage(imageMarkdown, Path.GetFileNameWithoutExtension(content), MessageType.MARKDOWN, "");
                        }

                    }
                    else
                    {
                        Console.WriteLine("钉钉Webhook文件仅支持图片");
                        // Non-image files are refused locally with code -1 and no network call.
                        return new WebhookResponse(-1, "钉钉Webhook文件仅支持图片");
                    }




                    break;
                default:
                    break;
            }
            string text = JsonConvert.SerializeObject(message);
            // The signed url, not Config.Url, is posted to, so the signature parameters reach the
            // server.
            return Post(text, url);
        }

        private WebhookResponse SendWXWorkMessage(string content,
            MessageType messageType,
            string title = "",
            string filePath = "")
        {
            // The same keyword prefix as the other services is used, but it is applied only to the
            // text message below.
            var replyContent = $@"{Config.Keyword}{(string.IsNullOrEmpty(Config.Keyword) ? "" : " ")}{content}";

            dynamic message = null;

            switch (messageType)
            {
                case MessageType.TEXT:
                    // The mention list is a List rather than an array so the @all entry can be
                    // appended afterwards through the dynamic reference.
                    message = new { msgtype = "text", text = new { content = replyContent, mentioned_mobile_list = (Config.Mobile ?? "").Split(',').ToList() } };
                    if (Config.AtAll)
                    {
                        // Adding "@all" to the mobile list is how everyone is mentioned, in place
                        // of a separate flag.
                        message.text.mentioned_mobile_list.Add("@all");
                    }
                    break;
                case MessageType.MARKDOWN:
                    // The title takes its own line only when non-empty. Otherwise the markdown is
                    // the content alone, without the keyword prefix.
                    var titleLine = string.IsNullOrEmpty(title) ? "" : title + Environment.NewLine;
                    message = new { msgtype = "markdown", markdown = new { content = titleLine + content } };
                    break;
                case MessageType.FILE:
                    try
                    {
                        // UploadFile returns the media id the file message refers to. Any failure,
                        // including a missing file or a bad URL key, is turned into a -1 response
                        // below.
                        var attachment = UploadFile(content);
                        message = new { msgtype = "file", file = new { media_id = attachment } };
                    }
                    catch (Exception ex)
                    {
                        return new WebhookResponse(-1, "上传文件失败，详情：" + ex.Message);
                    }
                    break;
                case MessageType.RICH:

                    try
                    {
                        //上传图片
                        var attachment = string.IsNullOrEmpty(filePath) ? "" : UploadFile(filePath);

                       

                        message = new
                        {
                            msgtype = "template_card",
                            template_card = new
                            {
                                card_type = "text_notice",
                                main_title = new
                                {
                                    title = title,

                                    desc = content
                                },
                                quote_area = new[] { new { title = "点击查看", desc = "详情", type = 2, quote_text = attachment } },
                                card_action = new { type = 1, url = "https://www.baidu.com" },
                            }
                        };
                    }
                    catch (Exception ex)
                    {
                        // Upload exceptions are reported with code -1 and the exception message,
                        // and no card is posted.
                        return new WebhookResponse(-1, "发送请求失败，详情：" + ex.Message);
                    }

                    break;
                default:
                    break;
            }
            string text = JsonConvert.SerializeObject(message);
            return Post(text, Config.Url);
        }

        private WebhookResponse SendFeishuMessage(string content,
            string title,
            MessageType messageType)
        {
            // The same test is repeated below. This flag decides which message shape the TEXT case
            // builds.
            bool hasSign = !string.IsNullOrEmpty(Config.Sign);

            long timestamp = 0;

            var sign = string.Empty;

            if (!string.IsNullOrEmpty(Config.Sign))
            {
                // When Sign is empty, the timestamp stays 0 and the sign stays empty, and neither
                // field is sent.
                timestamp = ToUTC(DateTime.Now);

                var stringToSign = timestamp + "\n" + Config.Sign;

                var signData = GetHmac(stringToSign, Config.Sign);

                sign = Convert.ToBase64String(signData);
            }
            var replyContent = $@"{Config.Keyword}{(string.IsNullOrEmpty(Config.Keyword) ? "" : " ")}{content}";

            var at = new { atMobiles = (Config.Mobile ?? "").Split(',').ToList(), isAtAll = Config.AtAll };

            dynamic message = null;

            switch (messageType)
            {
                case MessageType.TEXT:
                    if (hasSign)
                    {
                        // A signed message carries the timestamp and sign fields in the JSON body
                        // itself, rather than in the URL as the DingDing branch does.
                        message = new
                        {
                            timestamp = timestamp,
                            sign = sign,
                            msg_type = "text",
                            content = new { text = replyContent }
                        };
                    }
                    else
                    {
                        message = new
                        {
                            msg_type = "text",
                            content = new { text = replyContent }
                        };
                    }


                    break;
                case MessageType.MARKDOWN:
                    // Markdown and file messages are refused locally with code -1, before any
                    // network call.
                    return new WebhookResponse(-1, "飞书Webhook暂不支持Markdown");

                case MessageType.FILE:
                    return new WebhookResponse(-1, "飞书Webhook暂不支持发送文件");
                default:
                    break;
            }
            string text = JsonConvert.SerializeObject(message);
            return Post(text, Config.Url);
        }

        /// <summary>
        /// 文件上传，企业微信支持上传
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string UploadFile(string filePath)
        {
            // A blank path or a path that does not exist fails with an exception before any work
            // is done.
            bool fileExist = !string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath);
            if (!fileExist)
            {
                throw new Exception("文件非法或者不存在");
            }

            string[] normalImageFiles = new[] { ".jpg", ".png", ".jpeg" };
            string sourcePath = filePath;
            // Only .jpg, .png and .jpeg images, matched case-insensitively, go through resizing.
            // sourcePath keeps the caller's path so a temporary copy can be recognized later.
            if (normalImageFiles.Contains(Path.GetExtension(filePath).ToLower()))
            {
                //压缩图片
                filePath = CompressImageSize(filePath);
            }

            //获取Key
            Uri myUri = new Uri(Config.Url);
            // Query parameter names are upper-cased so the key is found whatever its casing. Two
            // names differing only in case would make Dictionary.Add throw.
            var query = System.Web.HttpUtility.ParseQueryString(myUri.Query);
            var queryValues = new Dictionary<string, string>();
            foreach (var item in query)
            {
                queryValues.Add(item.ToString().ToUpper(), query[item.ToString()]);
            }
            var key = string.Empty;
            if (queryValues.ContainsKey("KEY"))
            {
                key = queryValues["KEY"];
            }
            if (string.IsNullOrEmpty(key))
            {
                // A webhook URL without a non-empty key parameter cannot be mapped to the upload
                // endpoint, so the method throws.
                throw new Exception($"非法Webhook地址：{Config.Url}");
            }

            // 上传地址
            var uploadUrl = $"https://qyapi.weixin.qq.com/cgi-bin/webhook/upload_media?key={key}&type=file";

            // 生成随机字符串
            String boundary = Guid.NewGuid().ToString().Substring(15);
            // 控制字符
            String beginBoundary = "---------------------------" + boundary;
            // A GUID string has 36 characters, so Substring(15) leaves 21. Both boundary lines use
            // 27 dashes, which is the 25 dashes of the header parameter plus the two dashes
            // multipart requires.
            String endBoundary = "---------------------------" + boundary + "--";

            using (var httpClient = new HttpClient())
            {
                var content = new MultipartFormDataContent();

                //读取文件到字节数组
                byte[] fileBlob = File.ReadAllBytes(filePath);
                // A resized copy is needed only for its bytes, so it and its own folder go now.
                if (filePath != sourcePath)
                {
                    // A path differing from sourcePath means CompressImageSize wrote a copy into
                    // its own GUID folder. Removing the file first lets the now-empty folder be
                    // deleted.
                    File.Delete(filePath);
                    Directory.Delete(Path.GetDirectoryName(filePath));
                }

                //文件头
                var strBuff = new StringBuilder();
                strBuff.AppendLine(beginBoundary);

                //参数必须同行
                strBuff.Append("\r\n");
                // Only the file name is used, and it is still available after deletion because it
                // is just a string.
                strBuff.AppendLine($"Content-Disposition: form-data;name=\"media\";filename=\"{Path.GetFileName(filePath)}\";filelength={fileBlob.Length}");
                strBuff.AppendLine($"Content-Type: application/octet-stream");

                strBuff.Append("\r\n");

                //转字节
                var header = Encoding.UTF8.GetBytes(strBuff.ToString());
                // The closing line is the boundary followed by "--", which marks the end of the
                // multipart body.
                var footer = Encoding.UTF8.GetBytes("\r\n" + endBoundary + "\r\n");

                // 定义缓存（缓存 = 头+文件+尾）
                byte[] body = new byte[header.Length + fileBlob.Length + footer.Length];

                // 将头、尾、文件数据拷入缓存
                header.CopyTo(body, 0);
                fileBlob.CopyTo(body, header.Length);
                // The footer is placed at the end of the buffer, which is right after the file
                // bytes given the buffer length.
                footer.CopyTo(body, body.Length - footer.Length);

                var byteContent = new ByteArrayContent(body);
                // The body is assembled by hand, so the content type must carry the boundary that
                // the header and footer lines use.
                byteContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=-------------------------" + boundary);
                content.Add(byteContent, "file");

                //发送
                var response = httpClient.PostAsync(uploadUrl, byteContent).Result;
                //接收响应数据
                var responseStr = response.Content.ReadAsStringAsync().Result;
                var fileUploadData = JsonConvert.DeserializeObject<FileUploadResponse>(responseStr);
                // Code 0 means success and yields the media id. Any other code becomes an
                // exception carrying the server's code and message.
                if (fileUploadData.Code == 0)
                {
                    return fileUploadData.MediaId;
                }
                else
                {
                    throw new Exception($"上传文件失败 [{fileUploadData.Code}]， 详情：{fileUploadData.Message}");
                }
            }
        }

        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <returns></returns>
        private static string CompressImageSize(string sourcePath)
        {
            string targetPath = null;
            //将源图片读取到内存中
            byte[] bytes = File.ReadAllBytes(sourcePath);
            MemoryStream memoryStream = new MemoryStream(bytes);
            using (var image = Image.FromStream(memoryStream))
            {
                // Images under 1500 pixels wide are returned unchanged by path, so the caller sees
                // no temporary file. Exactly 1500 is still redrawn, at ratio 1.
                if (image.Width < 1500)
                {
                    return sourcePath;
                }
                //图片压缩为分辨率为：宽1500*高(Heigth*1500/Width)的新图片;
                string path = $@"%temp%\rpa\{Guid.NewGuid().ToString("N")}\{Path.GetFileName(sourcePath)}";
                // Each call gets a fresh GUID folder under the expanded temp directory, so
                // concurrent calls with the same file name do not collide.
                targetPath = Environment.ExpandEnvironmentVariables(path);
                string dir = Path.GetDirectoryName(targetPath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                //计算等比缩放的宽度和高度
                var ratio = 1500.0 / image.Width;
                var newWidth = (int)(image.Width * ratio);
                // Both sides scale by the same ratio and are truncated to int. Example: 3000×2000
                // gives ratio 0.5 and a 1500×1000 image.
                var newHeight = (int)(image.Height * ratio);

                using Bitmap newImage = new Bitmap(newWidth, newHeight);

                using var graphics = Graphics.FromImage(newImage);
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                Rectangle destRect = new Rectangle(0, 0, newWidth, newHeight);
                graphics.DrawImage(image, destRect);

                // The copy is saved in the source image's own format, so its extension still
                // matches its content.
                newImage.Save(targetPath, image.RawFormat);
            }
            return targetPath;
        }


        private byte[] GetHmac(string message, string secret)
        {
            byte[] secretBytes = Encoding.UTF8.GetBytes(secret);

            byte[] dataBytes = Encoding.UTF8.GetBytes(message);
            using (HMACSHA256 hasher = new HMACSHA256(secretBytes))
            {
                // The 32-byte SHA-256 HMAC is returned raw, and callers Base64-encode it.
                return hasher.ComputeHash(dataBytes);
            }
        }

        /// <summary>
        /// DateTime 转 UTC时间 1970 。
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private long ToUTC(DateTime time)
        {
            // The offset in force now, daylight saving included, so the result is the UTC time.
            var utcOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            // The epoch is shifted by the local offset so that subtracting it from local now
            // equals UTC now minus the UTC epoch. Example: at UTC+8, local 08:00 on 1 January 1970
            // gives 0.
            DateTime epoch = new DateTime(1970, 1, 1).Add(utcOffset);

            TimeSpan toNow = DateTime.Now.Subtract(epoch);
            // Whole milliseconds are returned, with the fraction truncated by the cast. The value
            // is taken from the current clock.
            return (long)toNow.TotalMilliseconds;
        }

        /// <summary>
        /// 字符流数据转换
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public Stream GetStreamFromString(string text)
        {
            // The caller owns the returned stream, rewound to 0. Disposing the writer would also
            // close that stream.
            MemoryStream stream = new MemoryStream();
            var sw = new StreamWriter(stream);
            sw.Write(text);
            sw.Flush();
            stream.Position = 0;
            return stream;
        }

        public void CopyInputStreamToOutput(Stream fromStream, ref MemoryStream destination)
        {
            // The result holds destination's bytes followed by fromStream's. Example: "ab" then
            // "cd" give "abcd", positioned at 4. Both inputs must be seekable.
            MemoryStream outputStream = new MemoryStream();

            destination.Position = 0;
            destination.CopyTo(outputStream);

            fromStream.Position = 0;
            fromStream.CopyTo(outputStream);
            // The caller's reference is replaced by the new stream, and the old destination stream
            // is not disposed here.
            destination = outputStream;
        }

        private WebhookResponse Post(string data, string webHookUrl)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // A fresh client per call, with a three-minute timeout, blocks the calling
                    // thread until the reply arrives.
                    client.Timeout = TimeSpan.FromMinutes(3);
                    var content = new StringContent(data, Encoding.UTF8, "application/json");
                    var httpResponse = client.PostAsync(webHookUrl, content).Result;
                    var responseBody = httpResponse.Content.ReadAsStringAsync().Result;
                    // The reply JSON is mapped onto WebhookResponse, so the service's own code and
                    // message come back to the caller.
                    var response = JsonConvert.DeserializeObject<WebhookResponse>(responseBody);
                    // Nonzero codes are logged only when a message accompanies them. The response
                    // is returned either way.
                    if (response.Code != 0 && !string.IsNullOrEmpty(response.Message))
                    {
                        Console.WriteLine("Webhook异常：" + response.Message);
                    }
                    return response;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as network, timeout or unreadable JSON, is reported as code -1
                // with the exception message instead of being thrown.
                return new WebhookResponse() { Code = -1, Message = ex.Message };
            }

        }

        /// <summary>
        /// 获取钉钉AccessToken
        /// </summary>
        /// <returns></returns>
        private string GetDingToken()
        {
            try
            {
                // Without both app credentials no request is made, and null tells SendDingMessage
                // to skip the image upload.
                if (string.IsNullOrEmpty(Config.AppKey) || string.IsNullOrEmpty(Config.AppSecret))
                {
                    Console.WriteLine("请先配置AppKey和AppSecret");

                    return null;
                }
                string url = $"https://oapi.dingtalk.com/gettoken?appkey={Config.AppKey}&appsecret={Config.AppSecret}";
                using (HttpClient httpClient = new HttpClient())
                {

                    httpClient.Timeout = TimeSpan.FromMinutes(3);

                    var data = httpClient.GetStringAsync(url).Result;

                    var jsonObj = JObject.Parse(data);


                    // errcode is compared as text, so the numeric 0 in the JSON matches "0". A
                    // missing errcode throws and is caught below, returning null.
                    if (jsonObj["errcode"].ToString() == "0")
                    {
                        return jsonObj["access_token"].ToString();
                    }
                    else
                    {
                        // Token errors are logged and returned as null, never thrown.
                        Console.WriteLine($"获取Token失败：[{jsonObj["errcode"]}]{jsonObj["errmsg"]}");
                        return null;
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("获取Token失败：" + ex.Message);
                return null;
            }

        }

        /// <summary>
        /// 钉钉文件上传
        /// </summary>
        /// <param name="token"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string UploadDingFile(string token, string filePath)
        {
            // The same existence check as UploadFile applies, but the image is uploaded at its
            // original size.
            bool fileExist = !string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath);
            if (!fileExist)
            {
                throw new Exception("文件非法或者不存在");
            }

            // 上传地址
            var uploadUrl = $"https://oapi.dingtalk.com/media/upload?access_token={token}";


            using (var httpClient = new HttpClient())
            {
                using (var formData = new MultipartFormDataContent())
                {
                    using (FileStream fileStream = File.OpenRead(filePath))
                    {
                        // The file goes in the "media" part under its file name, next to a "type"
                        // field set to "file". The stream stays open until the request finishes.
                        formData.Add(new StreamContent(fileStream), "media", Path.GetFileName(filePath));
                        formData.Add(new StringContent("file"), "type");
                        var response = httpClient.PostAsync(uploadUrl, formData).GetAwaiter().GetResult();
                        if (response.IsSuccessStatusCode)
                        {
                            var responseStr = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                            var fileUploadData = JsonConvert.DeserializeObject<FileUploadResponse>(responseStr);
                            if (fileUploadData.Code == 0)
                            {
                                return fileUploadData.MediaId;
                            }
                            else
                            {
                                throw new Exception($"上传文件失败 [{fileUploadData.Code}]， 详情：{fileUploadData.Message}");
                            }
                        }
                        else
                        {
                            // An HTTP failure status is only logged, and null is returned in place
                            // of a media id.
                            Console.WriteLine("Failed to upload. Status code: " + response.StatusCode);

                            return null;
                        }

                    }
                }
            }
        }

    }
}
