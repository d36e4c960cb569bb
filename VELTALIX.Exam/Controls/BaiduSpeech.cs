/*
 * Sends a recorded WAV file to the Baidu speech recognition service and returns its parsed reply.
 * Each recognition first fetches a fresh access token with the client-credentials grant and keeps
 * it in a static field. It then posts a JSON body whose speech field holds the whole file. BaiAuth
 * and BaiduResult are the JSON shapes of the token reply and the recognition reply.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Net;
using System.IO;
using Newtonsoft.Json;

namespace VELTALIX.Exam.Controls
{
    public class BaiduSpeech
    {
        private static string serverURL = ConfigurationManager.AppSettings["BaiduSpeechUrl"];
        private static string token = "";
        private static string apiKey = "YOUR_API_KEY";
        private static string secretKey = "YOUR_SECRET_KEY";
        private static string cuid = "exam-client";
        private static string base64Str;
        /// <summary>
        /// 获取Token
        /// </summary>
        public static void getToken()
        {
            // The key and secret travel in the query string, so the POST body is empty; the reply
            // is parsed into BaiAuth and only access_token is kept.
            string URLGetToken = ConfigurationManager.AppSettings["BaiduTokenUrl"] + "?grant_type=client_credentials&client_id=" + apiKey +
                           "&client_secret=" + secretKey;
            string postData = "";
            WebClient wc = new WebClient();
            wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            wc.Encoding = Encoding.UTF8;
            string result = wc.UploadString(URLGetToken, postData);
            BaiAuth auth = JsonConvert.DeserializeObject<BaiAuth>(result);
            token = auth.access_token;
        }

        /// <summary>
        /// 请求百度语音转文字
        /// </summary>
        /// <param name="path"></param>
        public static BaiduResult BaiduSpeechToText(string path)
        {
            BaiduResult lmtResult = new BaiduResult();
            try
            {
                // A token is requested on every call, so each recognition makes two HTTP round
                // trips, and a failure here is caught below like any other.
                getToken();
                FileInfo file = new FileInfo(path);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serverURL);
                // 设置HttpWebRequest的相关属性
                request.SendChunked = true;
                request.ContentType = "application/json";
                request.Method = "POST";
                request.ProtocolVersion = HttpVersion.Version11;
                Dictionary<string, object> lmtdata = new Dictionary<string, object>();
                // Declares 16 kHz mono WAV in English. len is the raw file size in bytes, while
                // speech holds the file bytes, which Json.NET writes as a base64 string.
                lmtdata.Add("format", "wav");
                lmtdata.Add("rate", 16000);
                lmtdata.Add("channel", "1");
                lmtdata.Add("token", token);
                lmtdata.Add("cuid", cuid);
                lmtdata.Add("lan", "en");
                lmtdata.Add("len", file.Length);
                lmtdata.Add("speech", ConvertBas64(path));
                Encoding myEncoding = Encoding.GetEncoding("utf-8");
                // 设置要发送的数据
                byte[] buffer = myEncoding.GetBytes(JsonConvert.SerializeObject(lmtdata));
                using (Stream oStreamOut = request.GetRequestStream())
                {
                    oStreamOut.Write(buffer, 0, buffer.Length);
                }
                // 开始请求，并获取相应
                Console.WriteLine("Response:");
                string strResult = "";
                using (WebResponse response = request.GetResponse())
                {
                    Console.WriteLine(((HttpWebResponse)response).StatusCode);
                    using (StreamReader oStreamReader = new StreamReader(response.GetResponseStream()))
                    {
                        strResult = oStreamReader.ReadToEnd();
                    }
                }
                lmtResult = JsonConvert.DeserializeObject<BaiduResult>(strResult);
            }
            catch (Exception ex)
            {
                VELTALIX.Exam.Common.Loger.LogErr(ex);
            }
            // Any exception, whether from the token request, file reading or parsing, is logged
            // and leaves an empty BaiduResult with every field null, so callers must check result
            // for null rather than the returned object.
            return lmtResult;
        }

        public static byte[] ConvertBas64(string path)
        {
            // The file is opened outside the try, so a missing file throws to the caller. Read
            // errors after that return null, and the stream is closed either way.
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            try
            {
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, (int)fs.Length);
                return bytes;
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
    }

    public class BaiAuth
    {
        public string access_token { get; set; }
        public string session_key { get; set; }
        public string scope { get; set; }
        public string refresh_token { get; set; }
        public string session_secret { get; set; }
        public int expires_in { get; set; }
    }

    public class BaiduResult
    {
        public string corpus_no { get; set; }
        public string err_msg { get; set; }
        public string err_no { get; set; }
        public string sn { get; set; }
        public List<string> result { get; set; }
    }
}
