/*
 * Tests UpdateService's download and unpack steps against a local HttpListener. The test class is
 * itself the progress receiver, so every DownloadProgBar value lands in a list. The assembly-level
 * attribute turns off parallel runs for the whole test assembly, which keeps tests that share the
 * program folder and static state from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Ionic.Zip;
using VELTALIX.Exam.AutoUpdater;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VELTALIX.Exam.Tests
{
    public class UpdateServiceTests : IGetMessager
    {
        private readonly List<int> progress = new List<int>();
        private readonly string appBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

        void IGetMessager.DownloadProgBar(int value, int max)
        {
            progress.Add(value);
        }

        /// <summary>
        /// 在 127.0.0.1 上提供一次请求的应答
        /// </summary>
        private static string Serve(int status, byte[] body)
        {
            HttpListener listener = new HttpListener();
            // A random port from 18000 to 18999 makes a clash with the other test's listener
            // unlikely; HttpListener prefixes must end in a slash.
            string url = "http://127.0.0.1:" + (18000 + new Random().Next(1000)) + "/upgrade/";
            listener.Prefixes.Add(url);
            listener.Start();
            // The background thread answers every request with the same status and body, and it
            // does not keep the process alive; GetContext blocks until a request arrives.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    context.Response.StatusCode = status;
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return url + "update.zip";
        }

        [Fact]
        public void DownloadsWithProgressAndUnpacksOverTheProgramFolder()
        {
            // 100000 seeded random bytes barely compress, so the download is large enough to
            // report progress more than once.
            byte[] big = new byte[100000];
            new Random(1).NextBytes(big);
            MemoryStream zipped = new MemoryStream();
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("update_test/readme.txt", "new version");
                zip.AddEntry("update_test/big.bin", big);
                zip.Save(zipped);
            }
            string url = Serve(200, zipped.ToArray());
            string zipPath = Path.Combine(appBase, "update.zip");

            UpdateService.DownloadZip(url, zipPath, this);
            UpdateService.UnZip(url, zipPath, this);

            Assert.True(progress.Count > 1);
            Assert.Equal(100, progress[progress.Count - 1]);
            Assert.All(progress, o => Assert.InRange(o, 0, 100));
            Assert.Equal("new version", File.ReadAllText(Path.Combine(appBase, "update_test", "readme.txt")));
        }

        [Fact]
        public void MissingUpdateThrowsAndUnpacksNothing()
        {
            string url = Serve(404, new byte[0]);
            string folder = Path.Combine(appBase, "update_test");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);

            // Both calls sit in the lambda so the test passes whichever one throws; deleting the
            // folder beforehand makes its absence show that nothing was unpacked.
            Assert.Throws<WebException>(() =>
            {
                UpdateService.DownloadZip(url, Path.Combine(appBase, "update.zip"), this);
                UpdateService.UnZip(url, Path.Combine(appBase, "update.zip"), this);
            });
            Assert.False(Directory.Exists(folder));
        }
    }
}
