/*
 * Changes the default playback device's master volume through NAudio's Core Audio wrapper. Each
 * call looks up the default multimedia render endpoint, and any failure is written to the error
 * log instead of being thrown.
 */
using System;
using NAudio.CoreAudioApi;

namespace VELTALIX.Exam.Common
{
    /// <summary>
    /// 系统播放音量
    /// </summary>
    public class VolumeHelper
    {
        /// <summary>
        /// 设置音量为指定值（线程入口）
        /// </summary>
        public static void VolumeDownForValue(object value)
        {
            // The value is a percentage converted to the 0–1 scalar, e.g. 30 becomes 0.3; it is
            // typed as object so the method can serve as a thread entry point.
            Change(v => v.MasterVolumeLevelScalar = Convert.ToSingle(value) / 100f);
        }

        /// <summary>
        /// 降低一格
        /// </summary>
        public static void VolumeDown()
        {
            Change(v => v.VolumeStepDown());
        }

        /// <summary>
        /// 升高一格
        /// </summary>
        public static void VolumeUp()
        {
            Change(v => v.VolumeStepUp());
        }

        private static void Change(Action<AudioEndpointVolume> action)
        {
            try
            {
                // The endpoint is looked up again on each call, so a change of default device is
                // picked up.
                var device = new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                action(device.AudioEndpointVolume);
            }
            catch (Exception ex)
            {
                Loger.LogErr(ex);
            }
        }
    }
}
