/*
 * Lets the user check playback. The play button plays di.wav from the LocalResource folder under
 * the application base directory. The confirm button stops playback and raises OnFinishCheck so
 * the host can move on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VELTALIX.Exam.UserContrals
{
    /// <summary>
    /// 放音设备检测
    /// </summary>
    public partial class CheckDeviceUserControl : UserControl
    {
        public delegate void FinishCheck();
        public event FinishCheck OnFinishCheck;
        private MediaPlayer player = new MediaPlayer();

        public CheckDeviceUserControl()
        {
            InitializeComponent();
        }

        private void btn_Play_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens the file again, so pressing play a second time starts the sound
            // from the beginning.
            player.Open(new Uri(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"LocalResource\di.wav", UriKind.Absolute));
            player.Play();
        }

        private void btn_Confirm_Click(object sender, RoutedEventArgs e)
        {
            player.Close();
            // With no subscriber, confirming only stops the sound.
            if (OnFinishCheck != null)
                OnFinishCheck();
        }
    }
}
