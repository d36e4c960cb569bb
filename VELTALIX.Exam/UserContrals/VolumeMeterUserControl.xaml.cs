/*
 * Animates a five-bar microphone indicator from a background thread. Start launches a
 * lowest-priority thread that steps a counter every 300 ms and sends the bar update to the UI
 * thread through the Dispatcher. Stop clears the flag that the loop checks, so the thread ends
 * after its current sleep. The bar count comes only from that counter, not from captured audio.
 * The constructor lists the DirectSound capture device descriptions, and SelectedDeviceIndex picks
 * one by index, restarting the animation when AutoStart is set.
 * A thread that a later Start has replaced also ends after its current sleep, and the threads are
 * background threads, so none keeps the program running once its window has closed.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows;
using System.Threading;
using Microsoft.DirectX.DirectSound;
using System.Windows.Interop;
namespace VELTALIX.Exam.UserContrals
{
    /// <summary>
    /// VolumeMeterUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class VolumeMeterUserControl : System.Windows.Controls.UserControl
    {
        public delegate void VolumeChangedEventHandler(VolumeChangedEventArgs vcea);
        public event VolumeChangedEventHandler VolumeChanged;
        private int deviceIndex = -1;
        private int sampleDelay = 100;
        private int frameDelay = 10;
        public bool IsHaveVoice = false;
        private double volumeValue = 0;
        private static readonly int[] SAMPLE_FORMAT_ARRAY = {8, 2, 1};
        /// <summary>
        /// This field is static, so each new instance of the control replaces the device list
        /// shared by all instances.
        /// </summary>
        private static CaptureDevicesCollection audioDevices;
        private static StringCollection deviceNames;
        private const int SAMPLES = 8;
        private Microsoft.DirectX.DirectSound.CaptureBuffer buffer = null;
        private string deviceName = "(none)";
        private bool autoStart = true;
        /// <summary>
        /// 是否开始
        /// </summary>
        private bool isStart = true;
        /// <summary>
        /// 是否开始线程
        /// </summary>
        private Thread liveVolumeThread;

        /// <summary>
        /// 初始化组件
        /// </summary>
        public VolumeMeterUserControl ()
        {
            InitializeComponent();
            // Capture devices are enumerated on every construction, and deviceNames keeps their
            // descriptions in the same order, so an index into it matches the collection index.
            audioDevices = new CaptureDevicesCollection();
            deviceNames = new StringCollection();
            for (int i = 0; i < audioDevices.Count; i++)
            {
                deviceNames.Add(audioDevices [i].Description);
            }
        }

        /// <summary>
        /// 获取选择设置
        /// </summary>
        /// <value>The index of the selected devic.</value>
        public int SelectedDeviceIndex
        {
            // The index is looked up by name, so after an out-of-range set this returns the
            // position of "(none)", which is -1 unless a device has that description.
            get {return deviceNames.IndexOf(deviceName);}
            set
            {
                if (deviceIndex == value)
                    return;
                // Any change stops the running animation first, even when the new index turns out
                // to be out of range.
                Stop();
                if (value >= 0 && value < deviceNames.Count)
                {
                    deviceIndex = value;
                    deviceName = deviceNames[deviceIndex];
                    if (autoStart)
                    {
                        Start();
                    }
                }
                else
                {
                    deviceIndex = -1;
                    deviceName = "(none)";
                }
            }
        }
        /// <summary>
        /// 开始设置
        /// </summary>
        public bool AutoStart
        {
            get {return autoStart;}
            set {autoStart = value;}
        }
        /// <summary>
        /// 开始方法
        /// </summary>
        public void Start()
        {
            // Each call starts a fresh thread, and the flag must be set before the thread starts
            // or its loop would exit at once.
            isStart = true;
            liveVolumeThread = new Thread(updateProgress);
            liveVolumeThread.Priority = ThreadPriority.Lowest;
            liveVolumeThread.IsBackground = true;
            liveVolumeThread.Start();
        }
        /// <summary>
        /// 停止方法
        /// </summary>
        public void Stop()
        {
            // The thread is not joined; it only sees the cleared flag after its current 300 ms
            // sleep. Resetting volumeValue makes the next start begin from empty bars.
            isStart = false;
            volumeValue = 0;
        }
        /// <summary>
        /// 更新进度方法
        /// </summary>
        private void updateProgress()
        {
            while (isStart && liveVolumeThread == Thread.CurrentThread)
            {
                #region 判断是否开始
                // The counter runs 100, 200, … 700, then 0, one step per 300 ms. Through ShowMicro
                // that shows 0, 1, 2, 3, 4, 5, 5 and 0 bars, so one full loop takes 2.4 seconds.
                if (volumeValue > 600)
                {
                    volumeValue = 0;
                }
                else
                {
                    volumeValue += 100;
                }
                ShowMicro();
                Thread.Sleep(300);
                #endregion
            }
        }

        private void ShowMicro()
        {
            // BeginInvoke queues the update on the UI thread without blocking this worker, and
            // volumeValue is read when the queued action runs, not when it is queued.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // All bars are hidden first, so each branch below only has to show the bars for
                // its range.
                bd_five.Visibility = Visibility.Hidden;
                bd_four.Visibility = Visibility.Hidden;
                bd_three.Visibility = Visibility.Hidden;
                bd_two.Visibility = Visibility.Hidden;
                bd_one.Visibility = Visibility.Hidden;
                #region 音量控制
                if (volumeValue <= 100) { }
                else if (volumeValue > 100 && volumeValue <= 200)
                {
                    bd_one.Visibility = Visibility.Visible;
                }
                else if (volumeValue > 200 && volumeValue <= 300)
                {
                    bd_one.Visibility = Visibility.Visible;
                    bd_two.Visibility = Visibility.Visible;
                }
                else if (volumeValue > 300 && volumeValue <= 400)
                {
                    bd_one.Visibility = Visibility.Visible;
                    bd_two.Visibility = Visibility.Visible;
                    bd_three.Visibility = Visibility.Visible;
                }
                else if (volumeValue > 400 && volumeValue <= 500)
                {
                    bd_one.Visibility = Visibility.Visible;
                    bd_two.Visibility = Visibility.Visible;
                    bd_three.Visibility = Visibility.Visible;
                    bd_four.Visibility = Visibility.Visible;
                }
                else if (volumeValue > 500)
                {
                    bd_one.Visibility = Visibility.Visible;
                    bd_two.Visibility = Visibility.Visible;
                    bd_three.Visibility = Visibility.Visible;
                    bd_four.Visibility = Visibility.Visible;
                    bd_five.Visibility = Visibility.Visible;
                }
                #endregion
            }));

        }

    }

    /// <summary>
    /// Carries a volume change for the left and right channels; DeltaLeft is newLeft minus oldLeft,
    /// so a change from 30 to 50 gives 20.
    /// </summary>
    public class VolumeChangedEventArgs : EventArgs
    {
        private int oldLeft;
        private int newLeft;
        private int newRight;
        public VolumeChangedEventArgs (int oldLeft, int newLeft, int newRight)
        {
            this.oldLeft = oldLeft;
            this.newLeft = newLeft;
            this.newRight = newRight;
        }
        public int OldLeft {get {return oldLeft;}}
        public int NewLeft {get {return newLeft;}}
        public int NewRight {get {return newRight;}}
        public int DeltaLeft {get {return newLeft - oldLeft;}}
    }
}
