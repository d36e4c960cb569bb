/*
 * Stand-in for the Managed DirectX DirectSound capture API (Microsoft.DirectX.DirectSound), which
 * is not available here. There is one capture device; it "hears" the PCM data of the WAV file
 * named by the appSettings key CaptureWaveFile (a relative path is taken relative to the
 * application base directory). After Start the data arrives in real time, at the requested
 * format's AverageBytesPerSecond, into the circular capture buffer; once the file's data is used
 * up the capture position stops advancing. The file's format is assumed to equal the requested
 * one, so no conversion is done.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.DirectSound
{
    /// <summary>
    /// 采集设备信息
    /// </summary>
    public struct DeviceInformation
    {
        public string Description { get; set; }
        public Guid DriverGuid { get; set; }
    }

    /// <summary>
    /// 采集设备列表，这里只有一个读取 WAV 文件的设备
    /// </summary>
    public class CaptureDevicesCollection
    {
        private readonly DeviceInformation[] devices =
        {
            new DeviceInformation { Description = "Primary Sound Capture Driver", DriverGuid = Guid.Empty }
        };

        public int Count
        {
            get { return devices.Length; }
        }

        public DeviceInformation this[int index]
        {
            get { return devices[index]; }
        }
    }

    /// <summary>
    /// 采集设备
    /// </summary>
    public class Capture
    {
        public Capture(Guid driverGuid)
        {
        }

        /// <summary>
        /// 读取 CaptureWaveFile 指定的 WAV 文件的 data 块
        /// </summary>
        internal byte[] ReadSourceData()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["CaptureWaveFile"]);
            byte[] file = File.ReadAllBytes(path);
            int pos = 12;
            while (pos + 8 <= file.Length)
            {
                string id = Encoding.ASCII.GetString(file, pos, 4);
                int size = BitConverter.ToInt32(file, pos + 4);
                if (id == "data")
                {
                    byte[] data = new byte[Math.Min(size, file.Length - pos - 8)];
                    Array.Copy(file, pos + 8, data, 0, data.Length);
                    return data;
                }
                pos += 8 + size + (size & 1);
            }
            return new byte[0];
        }
    }

    public enum WaveFormatTag
    {
        Pcm = 1
    }

    /// <summary>
    /// 波形格式
    /// </summary>
    public struct WaveFormat
    {
        public WaveFormatTag FormatTag { get; set; }
        public int SamplesPerSecond { get; set; }
        public short BitsPerSample { get; set; }
        public short Channels { get; set; }
        public short BlockAlign { get; set; }
        public int AverageBytesPerSecond { get; set; }
    }

    /// <summary>
    /// 采集缓冲区描述
    /// </summary>
    public class CaptureBufferDescription
    {
        public int BufferBytes { get; set; }
        public WaveFormat Format { get; set; }
    }

    public enum LockFlag
    {
        None = 0
    }

    /// <summary>
    /// 循环采集缓冲区
    /// </summary>
    public class CaptureBuffer
    {
        private readonly byte[] source;
        private readonly byte[] buffer;
        private readonly WaveFormat format;
        private readonly Stopwatch clock = new Stopwatch();
        private bool looping;
        /// <summary>
        /// 已写入缓冲区的源数据字节数
        /// </summary>
        private long written;

        public CaptureBuffer(CaptureBufferDescription desc, Capture parent)
        {
            format = desc.Format;
            buffer = new byte[desc.BufferBytes];
            source = parent.ReadSourceData();
        }

        public void Start(bool looping)
        {
            this.looping = looping;
            clock.Start();
        }

        public void Stop()
        {
            Update();
            clock.Stop();
        }

        public void GetCurrentPosition(out int capturePosition, out int readPosition)
        {
            Update();
            capturePosition = (int)(written % buffer.Length);
            readPosition = capturePosition;
        }

        public Array Read(int bufferStartingLocation, Type returnedDataType, LockFlag flag, params int[] ranks)
        {
            Update();
            Array result = Array.CreateInstance(returnedDataType, ranks);
            byte[] bytes = new byte[Buffer.ByteLength(result)];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = buffer[(bufferStartingLocation + i) % buffer.Length];
            }
            Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
            return result;
        }

        /// <summary>
        /// 按经过的时间把源数据写入循环缓冲区
        /// </summary>
        private void Update()
        {
            lock (buffer)
            {
                long due = clock.ElapsedTicks * format.AverageBytesPerSecond / Stopwatch.Frequency;
                due -= due % Math.Max((int)format.BlockAlign, 1);
                due = Math.Min(due, source.Length);
                if (!looping)
                {
                    due = Math.Min(due, buffer.Length);
                }
                for (; written < due; written++)
                {
                    buffer[written % buffer.Length] = source[written];
                }
            }
        }
    }
}
