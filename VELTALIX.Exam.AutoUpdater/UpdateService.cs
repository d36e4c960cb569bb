/*
 * Downloads a zip archive from a URL to a local file, extracts it over the application's base
 * directory, and can launch the exam executable from that same directory. UnZip downloads only
 * when the archive file is missing, then overwrites existing files without prompting. During the
 * download, progress goes to the supplied IGetMessager as a percentage. OpenExam does not depend
 * on the other two methods and starts the process without waiting for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using Ionic.Zip;

namespace VELTALIX.Exam.AutoUpdater
{
    /// <summary>
    /// 更新文件
    /// </summary>
    public class UpdateService
    {
        /// <summary>
        /// 下载文件获取文件流
        /// </summary>
        /// <param name="url">Url地址</param>
        /// <param name="filepath">存储路径</param>
        /// <param name="igm">主底层道层传值</param>
        public static void DownloadZip(string url, string filepath, IGetMessager igm)
        {
            //是否插入开始值
            long BeginPos = 0;
            FileStream fs = null;

            // Any earlier file at the target path is removed before a new one is created.
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }

            if (fs == null)
            {
                fs = new FileStream(filepath, FileMode.Create);
            }

            using (fs)
            {
                WebRequest httpRequest = HttpWebRequest.Create(url);
                //插入开始值
                if (BeginPos > 0)
                {
                    if (httpRequest is HttpWebRequest)
                    {
                        ((HttpWebRequest)httpRequest).AddRange(BeginPos);
                    }

                    else
                    {
                        ((FtpWebRequest)httpRequest).ContentOffset = BeginPos;
                    }
                }

                long ResponseContentLength = httpRequest.GetResponse().ContentLength;

                using (Stream ns = httpRequest.GetResponse().GetResponseStream())
                {
                    // Each read waits at most 60 seconds, and a stalled read beyond that throws
                    // out of the loop.
                    ns.ReadTimeout = 1000 * 60;
                    byte[] bt = new byte[1024];

                    long tempBeginPos = BeginPos;
                    var len = ns.Read(bt, 0, bt.Length);

                    while (len > 0)
                    {
                        tempBeginPos += len;

                        // A server that sends no length reports -1, so no progress is sent. For
                        // example, after 512 KB of a 1 MB body the value is 50, sent with a
                        // maximum of 100.
                        if (ResponseContentLength > 0)
                            igm.DownloadProgBar((int)((float)tempBeginPos / (ResponseContentLength + BeginPos) * 100), 100);
                        fs.Write(bt, 0, len);
                        len = ns.Read(bt, 0, bt.Length);
                    }
                }

                httpRequest.Abort();
            }
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="url">文件地址</param>
        /// <param name="filepath">文件存储地址</param>
        public static void UnZip(string url, string filepath, IGetMessager igm)
        {
            //解压目标
            string unzippath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            // An archive already on disk is reused as it is, with no new download and no check of
            // its contents.
            if (!File.Exists(filepath))
            {
                DownloadZip(url, filepath, igm);
            }

            using (ZipFile zip = ZipFile.Read(filepath))
            {
                zip.ExtractAll(unzippath, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        public static void OpenExam()
        {
            Process cmd = new Process();
            var path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "VELTALIX.Exam.exe";
            cmd.StartInfo.FileName = path;
            cmd.StartInfo.UseShellExecute = false;
            cmd.StartInfo.CreateNoWindow = true;
            cmd.StartInfo.RedirectStandardOutput = true;
            // Start returns once the process is launched, without waiting for it to exit.
            cmd.Start();
        }
    }
}
