/*
 * Checks the microphone by recording for a fixed span and then playing the recording back. The
 * record button starts a SoundRecord that writes to fileName, along with the volume meter and the
 * uc_Progress countdown. When uc_Progress raises OnFinishProc, Progress_OnFinishProc stops both,
 * drops the recorder and plays the file from the voice folder. Confirm stops playback and raises
 * OnFinishCheck.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VELTALIX.Exam.BLL;
using VELTALIX.Exam.Common;

namespace VELTALIX.Exam.UserContrals
{
    /// <summary>
    /// 麦克风检测：录音 voice/用户Id_1Test.wav 并回放
    /// </summary>
    public partial class CheckMicrophoneUserControl : UserControl
    {
        public delegate void FinishCheck();
        public event FinishCheck OnFinishCheck;
        private MediaPlayer player = new MediaPlayer();
        private SoundRecord record;
        /// <summary>
        /// The name is built from UserLoginBLL.userId when the control is created, so a user id set
        /// later is not picked up.
        /// </summary>
        private string fileName = UserLoginBLL.userId + "_1Test.wav";

        public CheckMicrophoneUserControl()
        {
            InitializeComponent();
            uc_Progress.OnFinishProc += Progress_OnFinishProc;
        }

        private void btn_Record_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops any playback of the previous take before a new recording starts.
                player.Close();
                // The button stays disabled until the countdown ends, so a second recorder cannot
                // be started over the first.
                btn_Record.IsEnabled = false;
                record = new SoundRecord();
                record.SetFileName(fileName);
                record.RecStart();
                uc_Volume.SelectedDeviceIndex = 0;
                uc_Volume.Start();
                uc_Progress.MaxValue = 5000;
                uc_Progress.Start();
            }
            catch (Exception ex)
            {
                // On any failure the exception is logged through Loger.LogErr and the button is
                // enabled again so the user can retry.
                Loger.LogErr(ex);
                btn_Record.IsEnabled = true;
            }
        }

        /// <summary>
        /// 倒计时结束：停止录音并回放
        /// </summary>
        private void Progress_OnFinishProc()
        {
            uc_Volume.Stop();
            record.RecStop();
            record = null;
            btn_Record.IsEnabled = true;
            // Path.GetFullPath resolves against the current working directory, not the application
            // base directory that CheckDeviceUserControl uses for di.wav.
            player.Open(new Uri(Path.GetFullPath("voice/" + fileName), UriKind.Absolute));
            player.Play();
        }

        private void btn_Confirm_Click(object sender, RoutedEventArgs e)
        {
            player.Close();
            if (OnFinishCheck != null)
                OnFinishCheck();
        }
    }
}
