/*
 * Records through SoundRecord while the capture device is expected to play speech.wav, then checks
 * the format fields of the saved voice file and that its data chunk matches the source byte for
 * byte.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using VELTALIX.Exam.Common;
using Xunit;

namespace VELTALIX.Exam.Tests
{
    public class SoundRecordTests
    {
        [Fact]
        public void RecordingHoldsTheCaptureDeviceSound()
        {
            byte[] source = DataOf(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "speech.wav")));
            SoundRecord record = new SoundRecord();
            record.SetFileName("soundrecord_test.wav");
            record.RecStart();
            // At 16000 Hz, 16-bit mono, the sound runs 32000 bytes a second, so 64000 bytes of
            // data waits 2000 ms plus a 700 ms margin.
            Thread.Sleep(source.Length * 1000 / 32000 + 700);
            record.RecStop();

            byte[] wav = File.ReadAllBytes("voice/soundrecord_test.wav");
            Assert.Equal(1, BitConverter.ToInt16(wav, 22));
            Assert.Equal(16000, BitConverter.ToInt32(wav, 24));
            Assert.Equal(16, BitConverter.ToInt16(wav, 34));
            Assert.Equal(source, DataOf(wav));
        }

        /// <summary>
        /// 取 WAV 文件 data 块的内容
        /// </summary>
        private static byte[] DataOf(byte[] wav)
        {
            // Skips the 12-byte RIFF header, then each chunk's 8-byte header and body, until the
            // data chunk is reached.
            int pos = 12;
            while (Encoding.ASCII.GetString(wav, pos, 4) != "data")
            {
                pos += 8 + BitConverter.ToInt32(wav, pos + 4);
            }
            byte[] data = new byte[BitConverter.ToInt32(wav, pos + 4)];
            Array.Copy(wav, pos + 8, data, 0, data.Length);
            return data;
        }
    }
}
