/*
 * Sends HTTP requests to the exam server with WebClient and reads JSON replies. Each relative path
 * is resolved against the ExamServerUrl app setting, and the response is deserialized with
 * Json.NET into the requested type.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace VELTALIX.Exam.BLL
{
    /// <summary>
    /// 与考试服务器的 HTTP 交互，地址取自设置 ExamServerUrl
    /// </summary>
    internal static class ExamServer
    {
        internal static string Url(string path)
        {
            // Standard Uri resolution: if the base does not end in '/', its last segment is
            // replaced, so ".../exam" plus "api/login" becomes ".../api/login".
            return new Uri(new Uri(ConfigurationManager.AppSettings["ExamServerUrl"]), path).ToString();
        }

        internal static T Get<T>(string path)
        {
            using (WebClient wc = new WebClient() { Encoding = Encoding.UTF8 })
            {
                return JsonConvert.DeserializeObject<T>(wc.DownloadString(Url(path)));
            }
        }

        internal static T Post<T>(string path, byte[] body, string contentType)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Headers[HttpRequestHeader.ContentType] = contentType;
                // The response bytes are decoded as UTF-8 before they are deserialized.
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(wc.UploadData(Url(path), body)));
            }
        }
    }
}
