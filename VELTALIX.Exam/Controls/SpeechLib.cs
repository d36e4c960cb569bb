/*
 * Calls the Microsoft speech recognition REST service for a WAV file and parses the detailed JSON
 * reply into Entity.BingResult. A SpeechLib instance fetches an access token from the token
 * service with a subscription key when it is constructed, and renews the token on a timer.
 * SpeechToText builds such an instance and then streams the audio file in chunks in a POST request
 * authenticated by the subscription key header.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace VELTALIX.Exam.Controls
{
    public class SpeechLib
    {
        public static readonly string FetchTokenUri = ConfigurationManager.AppSettings["BingTokenUrl"];
        private string subscriptionKey;
        private string token;
        /// <summary>
        /// The infinite period makes this a one-shot timer: it fires once and each callback re-arms
        /// it, so renewals never overlap.
        /// </summary>
        private System.Threading.Timer accessTokenRenewer;
        //Access token expires every 10 minutes. Renew it every 9 minutes only.
        private const int RefreshTokenDuration = 9;
        private static string TokenData = "YOUR_SUBSCRIPTION_KEY";

        /// <summary>
        /// Creates a new instance of the cllient.
        /// </summary>
        /// <param name="subscriptionKey">Subscription key which provides access to this API. Found in your Keys settings.</param>
        public SpeechLib(string subscriptionKey)
        {
            this.subscriptionKey = subscriptionKey;
            // The first token is fetched synchronously, so the constructor blocks on the network
            // and throws if the request fails.
            this.token = FetchToken(FetchTokenUri, subscriptionKey);
            // renew the token on set duration.
            accessTokenRenewer = new System.Threading.Timer(new TimerCallback(OnTokenExpiredCallback),
                                           this,
                                           TimeSpan.FromMinutes(RefreshTokenDuration),
                                           Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        /// <returns>Access token.</returns>
        public string GetAccessToken()
        {
            return this.token;
        }

        private void RenewAccessToken()
        {
            this.token = FetchToken(FetchTokenUri, this.subscriptionKey);
            Console.WriteLine("Renewed token.");
        }

        private void OnTokenExpiredCallback(object stateInfo)
        {
            // Renewal errors are only written to the console. The finally block re-arms the timer
            // anyway, so a failed renewal is tried again 9 minutes later while the old token stays
            // in place.
            try
            {
                RenewAccessToken();
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Failed renewing access token. Details: {0}", ex.Message));
            }
            finally
            {
                try
                {
                    accessTokenRenewer.Change(TimeSpan.FromMinutes(RefreshTokenDuration), Timeout.InfiniteTimeSpan);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(string.Format("Failed to reschedule the timer to renew access token. Details: {0}", ex.Message));
                }
            }
        }
        /// <summary>
        /// 获取Token
        /// </summary>
        /// <param name="fetchUri"></param>
        /// <param name="subscriptionKey"></param>
        /// <returns></returns>
        private string FetchToken(string fetchUri, string subscriptionKey)
        {
            // The service takes an empty form POST with the key in the Ocp-Apim-Subscription-Key
            // header and returns the token as the plain response body, which is stored without
            // parsing.
            string URLGetToken = fetchUri + "/issueToken";
            string postData = "";
            WebClient wc = new WebClient();
            wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            wc.Headers["Ocp-Apim-Subscription-Key"] = subscriptionKey;
            wc.Encoding = Encoding.UTF8;
            return wc.UploadString(URLGetToken, postData);
        }
        /// <summary>
        /// 请求必应语音转文字
        /// </summary>
        /// <param name="audioFile"></param>
        public static Entity.BingResult SpeechToText(string audioFile)
        {
            // The instance is created before the try, so a failed token fetch here throws to the
            // caller instead of returning null. Each call builds a new instance with its own token
            // and timer, and disposes the timer when it returns.
            SpeechLib speechLib = new SpeechLib(TokenData);
            string requestUri = ConfigurationManager.AppSettings["BingSpeechUrl"] + "?language=en-US&format=detailed";
            try
            {
                string accessToken = speechLib.GetAccessToken();
                Console.WriteLine("Request Uri: " + requestUri + Environment.NewLine);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri);
                // Chunked sending lets the body go out without a Content-Length, since the file is
                // copied piece by piece.
                request.SendChunked = true;
                request.Accept = @"application/json;text/xml";
                request.Method = "POST";
                request.ProtocolVersion = HttpVersion.Version11;
                request.ContentType = @"audio/wav; codec=audio/pcm; samplerate=16000";
                request.Headers["Ocp-Apim-Subscription-Key"] = TokenData;
                using (FileStream fs = new FileStream(audioFile, FileMode.Open, FileAccess.Read))
                {
                    /*
                     * Open a request stream and write 1024 byte chunks in the stream one at a time.
                     */
                    byte[] buffer = null;
                    int bytesRead = 0;
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        /*
                         * Read 1024 raw bytes from the input audio file.
                         */
                        buffer = new Byte[checked((uint)Math.Min(1024, (int)fs.Length))];
                        // The buffer is at most 1024 bytes and shrinks to the file size for small
                        // files. An empty file gives a zero-length buffer, so the first read
                        // returns 0 and no body bytes are sent.
                        while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            requestStream.Write(buffer, 0, bytesRead);
                        }
                        /*
                         * You must explicitly flush the buffer!
                         */
                        requestStream.Flush();
                    }
                }
                /*
                 * Get the response from the service.
                 */
                string strResult = "";
                using (WebResponse response = request.GetResponse())
                {
                    Console.WriteLine(((HttpWebResponse)response).StatusCode);
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        strResult = sr.ReadToEnd();
                    }
                }
                return JsonConvert.DeserializeObject<Entity.BingResult>(strResult);
            }
            catch (Exception ex)
            {
                // Failures inside the try, including the WebException that GetResponse throws for
                // an error HTTP status, are logged and return null.
                VELTALIX.Exam.Common.Loger.LogErr(ex);
                return null;
            }
            finally
            {
                speechLib.accessTokenRenewer.Dispose();
            }
        }
    }
}
