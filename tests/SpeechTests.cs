/*
 * Checks both speech recognisers on speech.wav, what each returns for a file that does not exist,
 * and the word score PingFen computes from dict.properties in the program folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using VELTALIX.Exam.Controls;
using Xunit;

namespace VELTALIX.Exam.Tests
{
    /// <summary>
    /// 语音识别（stubs/speech_server.py）与单词评分
    /// </summary>
    public class SpeechTests
    {
        private static readonly string Speech = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "speech.wav");

        [Fact]
        public void BaiduRecognisesTheRecording()
        {
            BaiduResult result = BaiduSpeech.BaiduSpeechToText(Speech);

            Assert.Equal("success.", result.err_msg);
            Assert.Equal("how are you", result.result[0]);
        }

        [Fact]
        public void BingRecognisesTheRecording()
        {
            var result = SpeechLib.SpeechToText(Speech);

            Assert.Equal("Success", result.RecognitionStatus);
            Assert.Equal("how are you", result.NBest.First().Lexical);
        }

        [Fact]
        public void MissingRecordingGivesWhatTheCallersCheck()
        {
            // Callers check these shapes: Baidu returns a result whose err_msg and result are both
            // null, while SpeechLib returns null itself.
            BaiduResult baidu = BaiduSpeech.BaiduSpeechToText("voice/missing.wav");

            Assert.Null(baidu.err_msg);
            Assert.Null(baidu.result);
            Assert.Null(SpeechLib.SpeechToText("voice/missing.wav"));
        }

        [Fact]
        public void WordScoreFollowsTheDictionary()
        {
            // Windows 下程序目录以分隔符结尾，PingFen 依此拼接 dict.properties 的路径
            var setup = (AppDomainSetup)typeof(AppDomain).GetMethod("getSetup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(AppDomain.CurrentDomain, null);
            if (!setup.ApplicationBase.EndsWith("/")) setup.ApplicationBase += "/";

            // An exact match is expected to score 100, a sentence sharing only some of its words
            // 50, and one sharing none 0; the second reference also carries a trailing full stop.
            Assert.Equal(100, PingFen.GetScoreBySpeech("THE BOY IS PLAYING FOOTBALL", "THE BOY IS PLAYING FOOTBALL"));
            Assert.Equal(50, PingFen.GetScoreBySpeech("THE BOYS PLAY WITH A CAT", "THE BOY IS PLAYING FOOTBALL."));
            Assert.Equal(0, PingFen.GetScoreBySpeech("XYZZY QWERTY", "HOW ARE YOU"));
        }
    }
}
