/*
 * Records from DirectSound capture device 0 into a 16 kHz, 16-bit, mono PCM WAV file in the
 * relative folder voice/. RecStart writes a placeholder header and starts a one-second circular
 * capture buffer; a background thread copies the newly captured part of that buffer to the file
 * every 50 ms. RecStop ends the thread, stops the buffer, copies what is left and writes the RIFF
 * header with the final sizes.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.DirectX.DirectSound;

namespace VELTALIX.Exam.Common
{
    /// <summary>
    /// 录音
    /// </summary>
    public class SoundRecord
    {
        /// <summary>
        /// 读取缓冲区的间隔（毫秒）
        /// </summary>
        private const int PollInterval = 50;
        private readonly Capture capture;
        private readonly WaveFormat format;
        private readonly int bufferSize;
        private CaptureBuffer captureBuffer;
        private string fileName;
        private BinaryWriter writer;
        private Thread pollThread;
        private volatile bool recording;
        /// <summary>
        /// 下次从缓冲区读取的位置
        /// </summary>
        private int nextOffset;
        /// <summary>
        /// 已写入文件的数据字节数
        /// </summary>
        private int dataLength;

        public SoundRecord()
        {
            CaptureDevicesCollection devices = new CaptureDevicesCollection();
            capture = new Capture(devices[0].DriverGuid);
            WaveFormat fmt = new WaveFormat();
            fmt.FormatTag = WaveFormatTag.Pcm;
            fmt.SamplesPerSecond = 16000;
            fmt.BitsPerSample = 16;
            fmt.Channels = 1;
            fmt.BlockAlign = (short)(fmt.Channels * fmt.BitsPerSample / 8);
            fmt.AverageBytesPerSecond = fmt.SamplesPerSecond * fmt.BlockAlign;
            format = fmt;
            bufferSize = fmt.AverageBytesPerSecond;
        }

        /// <summary>
        /// 设置录音文件名，文件保存在 voice 文件夹
        /// </summary>
        public void SetFileName(string filename)
        {
            Directory.CreateDirectory("voice");
            fileName = Path.Combine("voice", filename);
        }

        /// <summary>
        /// 开始录音
        /// </summary>
        public void RecStart()
        {
            nextOffset = 0;
            dataLength = 0;
            writer = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write));
            WriteHeader();
            CaptureBufferDescription desc = new CaptureBufferDescription();
            desc.BufferBytes = bufferSize;
            desc.Format = format;
            captureBuffer = new CaptureBuffer(desc, capture);
            recording = true;
            captureBuffer.Start(true);
            pollThread = new Thread(PollLoop);
            pollThread.IsBackground = true;
            pollThread.Start();
        }

        /// <summary>
        /// 停止录音并写好文件头
        /// </summary>
        public void RecStop()
        {
            recording = false;
            pollThread.Join();
            captureBuffer.Stop();
            ReadCaptured();
            writer.Seek(0, SeekOrigin.Begin);
            WriteHeader();
            writer.Close();
        }

        private void PollLoop()
        {
            while (recording)
            {
                ReadCaptured();
                Thread.Sleep(PollInterval);
            }
        }

        /// <summary>
        /// 把上次读取之后采集到的数据写入文件
        /// </summary>
        private void ReadCaptured()
        {
            int capturePos, readPos;
            captureBuffer.GetCurrentPosition(out capturePos, out readPos);
            int size = readPos - nextOffset;
            if (size < 0)
            {
                size += bufferSize;
            }
            size -= size % format.BlockAlign;
            if (size == 0)
            {
                return;
            }
            byte[] data = (byte[])captureBuffer.Read(nextOffset, typeof(byte), LockFlag.None, size);
            writer.Write(data);
            dataLength += data.Length;
            nextOffset = (nextOffset + size) % bufferSize;
        }

        /// <summary>
        /// 写 44 字节的 RIFF/WAVE 文件头
        /// </summary>
        private void WriteHeader()
        {
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + dataLength);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)format.FormatTag);
            writer.Write(format.Channels);
            writer.Write(format.SamplesPerSecond);
            writer.Write(format.AverageBytesPerSecond);
            writer.Write(format.BlockAlign);
            writer.Write(format.BitsPerSample);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(dataLength);
        }
    }
}
