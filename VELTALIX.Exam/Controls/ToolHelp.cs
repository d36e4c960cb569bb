/*
 * Collects static helpers for audio clip lengths and for walking the WPF visual tree.
 * GetTimeByFile reads duration through NAudio, and GetAMRFileDuration counts AMR frames in the raw
 * file. getasfTime asks the Windows MCI layer through winmm.dll after shortening the path with a
 * Kernel32 call. GetChildObjects and GetParentObject search down and up the visual tree for
 * elements of a given type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Media;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Media;
using NAudio.Wave;
using VELTALIX.Exam.Common;

namespace VELTALIX.Exam.Controls
{
    public class ToolHelp
    {
        /// <summary>
        /// 获取短路径名
        /// </summary>
        /// <param name="path"></param>
        /// <param name="shortPath"></param>
        /// <param name="shortPathLength"></param>
        /// <returns></returns>
        [DllImport("Kernel32", CharSet=CharSet.Auto)]
        private static extern int GetShortPathName(string path, StringBuilder shortPath, int shortPathLength);

        /// <summary>
        /// 声音控制
        /// </summary>
        /// <param name="m_strCmd"></param>
        /// <param name="m_strReceive"></param>
        /// <param name="m_v1"></param>
        /// <param name="m_v2"></param>
        /// <returns></returns>
        [DllImport("winmm.dll")]
        public static extern int mciSendString(string m_strCmd, StringBuilder m_strReceive, int m_v1, int m_v2);

        /// <summary>
        /// 获取时长（wav）
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static int GetTimeByFile(string path)
        {
            TimeSpan time = new TimeSpan();
            try
            {
                using (AudioFileReader reader = new AudioFileReader(path))
                {
                    time = reader.TotalTime;
                }
            }
            catch (Exception)
            {
                try
                {
                    // When NAudio can't read the file, it is copied once to the same path without
                    // its extension and read again. A path with no dot makes Substring throw, and
                    // the inner catch logs that.
                    string newFile = path.Substring(0, path.LastIndexOf("."));
                    if (!File.Exists(newFile))
                        File.Copy(path, newFile);
                    using (AudioFileReader reader = new AudioFileReader(newFile))
                    {
                        time = reader.TotalTime;
                    }
                }
                catch (Exception ex)
                {
                    VELTALIX.Exam.Common.Loger.LogErr(path);
                    VELTALIX.Exam.Common.Loger.LogErr(ex);
                }
            }
            // Any failure leaves time at zero and returns 0. The whole seconds are returned, so a
            // clip of 2 min 5.7 s gives 125.
            return (int)time.TotalSeconds;
        }
        /// <summary>
        /// 获取AMR时长
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static long GetAMRFileDuration(string fileName)
        {
            long duration = 0;//单位秒
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            //AMR12.2K每20ms一个包，每一帧包含有244位 
            byte[] packagesize = new byte[] { 12, 13, 15, 17, 19, 20, 26, 31, 5, 0, 0, 0, 0, 0, 0, 0 };
            int offset = 0;
            offset += 6;//AMR文件头防伪码，固定为6个字节："#!AMR/n"，即0x2321414D520A

            long size = fs.Length;

            byte[] _head = new byte[1];
            int cont = 0;
            // Frames are counted until the offset reaches the file length, and a frame type whose
            // table entry is 0 still moves the offset forward by one byte.
            while (offset < size)
            {
                fs.Seek(offset, SeekOrigin.Begin);//由开始位开始读取
                if (1 != fs.Read(_head, 0, 1)){
                    duration = size > 0 ? ((size - 6) / 650) : 0;
                    fs.Close();
                    break;
                }
                var v = (byte)((_head[0] >> 3) & 0x0F);//FT域3~6位，与_head[0]右对应3位，该变量可能是：0~8，15与其对应的大小：12、13、15、17、19、20、26、31、5、0、0、0、0、0、0、0
                offset += packagesize[v] + 1;
                //packagesize对应上面AMR包结构大小
                //1是因为计算AMR包结构是不包含_head[0]的长度，加上_head[0]的长度，才是每个AMR包的实际大小
                cont++;
            }
            // The frame count alone sets the result, in whole seconds by integer division: 251
            // frames give 5020 ms, so the result is 5.
            duration = (cont * 20) / 1000;//计算时常，见上
            fs.Close();
            return duration;
        }

        public static string getasfTime(string filePath)
        {
            StringBuilder shortPath = new StringBuilder(260);
            // The path is shortened into a MAX_PATH (260-character) buffer before it is passed to MCI.
            GetShortPathName(filePath, shortPath, shortPath.Capacity);
            string path = shortPath.ToString();
            StringBuilder returnstr = new StringBuilder(80);
            // Closing every MCI device this process opened frees the media alias, so the open
            // below can reuse it.
            mciSendString("close all",returnstr, returnstr.Capacity, 0);
            mciSendString("open \"" + path.Replace("\"", "") + "\" alias media", returnstr, returnstr.Capacity, 0);
            //获取到了一个字符串形形式的值，所以你需要转换为int形。
            mciSendString("status media length", returnstr, returnstr.Capacity, 0);
            // The status reply is parsed as milliseconds, so 125300 yields "00:02:05.3000000". An
            // empty or non-numeric reply throws FormatException to the caller.
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, (int)Convert.ToDouble(returnstr.ToString().Trim()));
            mciSendString("close media", null, 0, 0);
            //返回所获得的时间值
            return ts.ToString();
        }

        /// <summary>
        /// 获取子类
        /// </summary>
        /// <typeparam name="T">子类</typeparam>
        /// <param name="obj"></param>
        /// <param name="typename">对象的子类名称</param>
        /// <returns>返回子类列表</returns>
        public static List<T> GetChildObjects<T>(DependencyObject obj, Type typename) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> childList = new List<T>();
            // The search is depth-first and pre-order: a matching element comes before its own
            // descendants, and the search still goes inside matches. The runtime type must equal
            // typename exactly, so subclasses of it are skipped.
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T && child.GetType() == typename)
                {
                    childList.Add((T)child);
                }
                childList.AddRange(GetChildObjects<T>(child, typename));
            }
            return childList;
        }

        /// <summary>
        /// 获取父级控件
        /// </summary>
        /// <typeparam name="T">返回的父级控件类型</typeparam>
        /// <param name="obj">当前控件</param>
        /// <param name="name">控件的name属性</param>
        /// <returns></returns>
        public static T GetParentObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            // The walk starts at the parent, so obj itself is never returned. A null or empty name
            // accepts the first ancestor of type T, and null comes back once the root is passed.
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                if (parent is T && (((T)parent).Name == name | string.IsNullOrEmpty(name)))
                {
                    return (T)parent;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }
    }
}
