/*
 * Kills any running process named VELTALIX.Exam, then downloads and unpacks an update package and
 * starts the exam program again. The package address can be replaced by the first command-line
 * argument. The work runs on a thread-pool thread: UpdateService downloads the zip into the
 * application folder, unzips it and opens the exam, and then the window closes itself on the UI
 * thread. The window is passed to UpdateService as its IGetMessager, and progress values that
 * reach it from that thread are marshalled to the UI thread to drive the radial gauge and the
 * percentage text.
 */
using System;

using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace VELTALIX.Exam.AutoUpdater
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, IGetMessager
    {
        /// <summary>
        /// Default package address; replaced in the constructor when a command-line argument is
        /// given.
        /// </summary>
        private string SyncUpdateUrl = "http://203.0.113.10:8081/upgrade/update.zip";

        public MainWindow()
        {
            InitializeComponent();
            ShowUI();
            gd_whole.MouseDown += Gd_whole_MouseDown;
            // Runs before the worker is queued, so any VELTALIX.Exam process has been killed
            // before the download and unzip begin.
            CloseProcess();
            // Only the first argument is used as the package address; any further arguments are
            // ignored.
            if (App.Args.Length != 0) this.SyncUpdateUrl = App.Args[0];
            // Queuing the work lets the constructor return and the window appear; Update receives
            // a null state object.
            ThreadPool.QueueUserWorkItem(Update);
        }

        private void Gd_whole_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// 底层传值
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="max"></param>
        public void DownloadProgBar(int progress, int max)
        {
            // The progress value is shown as a percentage as it stands, so 42 shows "42%" whatever
            // max is.
            MessageOutput(progress);
        }
        /// <summary>
        /// 底层进度条值传值
        /// </summary>
        /// <param name="total"></param>
        public void MessageOutput(int total, string subtitle = "")
        {
            Action action = () =>
            {
                uc_rad.Value = total;
                tb_rat.Text = total.ToString()+"%";
            };
            // CheckAccess is true on the UI thread, so the action runs directly; from a worker
            // thread, Invoke blocks the caller until the UI thread has applied the value.
            if (uc_rad.CheckAccess())
            {
                action();
            }
            else
            {
                uc_rad.Dispatcher.Invoke(action);
            }

        }

        private void Update(object o)
        {
            try
            {
                // Download and unzip both work on the same file, update.zip, in the application
                // base folder.
                UpdateService.DownloadZip(SyncUpdateUrl, AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "update.zip", this);
                UpdateService.UnZip(SyncUpdateUrl, AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "update.zip", this);
                // The exam is opened only after the unzip has returned; an exception in any of
                // these three calls skips the rest and the close.
                UpdateService.OpenExam();
                // Closing must happen on the UI thread; BeginInvoke queues it and the worker
                // thread does not wait for it.
                this.Dispatcher.BeginInvoke(
                    new Action(delegate
                    {
                        this.Close();
                        GC.Collect();
                    }), new object[0]
                    );
            }
            catch (Exception ex)
            {
                // The message box is shown on the UI thread and the window stays open after a
                // failure.
                this.Dispatcher.BeginInvoke(new Action(() => MessageBox.Show("更新失败：" + ex.Message)));
            }
        }

        private void CloseProcess()
        {
            // Processes are matched by name without the ".exe" extension; Close only releases the
            // handle and does not wait for the killed process to exit.
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("VELTALIX.Exam");
            for (int i = 0; i < processes.Length; i++)
            {
                processes[i].Kill();
                processes[i].Close();
            }
        }

        /// <summary>
        /// 小屏适配
        /// </summary>
        private void ShowUI()
        {
            //小屏
            if (SystemParameters.PrimaryScreenWidth == 1080 && SystemParameters.PrimaryScreenHeight == 1920)
            { }
            else
            {
                // On any primary screen other than 1080 wide by 1920 high, the gauge gets a green
                // used brush and a pale unused brush; on that size it keeps its default brushes.
                uc_rad.UsageBrush = new SolidColorBrush(Color.FromRgb(0x29, 0xCC, 0x6D));
                uc_rad.UnusedBrush = new SolidColorBrush(Color.FromRgb(0xF4, 0xFC, 0xF7));
            }

        }
    }
}
