/*
 * Shows the finished exam's results, plays back the candidate's recorded answers and closes the
 * application. The constructor binds the view to the shared answer data, and RefreshData rebinds
 * it on the UI thread once that data has changed. Each toggle button in the score list carries a
 * Tag that picks a WAV file in the voice folder. Checking one toggle unchecks all the others and
 * starts that file on a single shared MediaPlayer. When playback ends, every toggle in the list is
 * cleared again. DeleteFile, run by the constructor, removes the microphone test recording and the
 * progress files that MainWindow names from the user id and the sheet id.
 */
using VELTALIX.Exam.BLL;
using VELTALIX.Exam.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace VELTALIX.Exam.UserContrals
{
    /// <summary>
    /// ExamFinishUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ExamFinishUserControl : UserControl
    {
        /// <summary>
        /// 开始计时
        /// </summary>
        private int beginTime = 0;
        /// <summary>
        /// 定时器
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();

        public ExamFinishUserControl()
        {
            InitializeComponent();
            // This binds to the answer data as it stands at construction, so later changes show
            // only after RefreshData runs.
            DataContext = Global.AnswerExamination;
            DeleteFile();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 刷新页面数据
        /// </summary>
        public void RefreshData()
        {
            // BeginInvoke queues the rebind on the control's dispatcher, so RefreshData can be
            // called from any thread, and it returns before the rebind has run.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                DataContext = null;
                DataContext = Global.AnswerExamination;
            }));
        }

        /// <summary>
        /// 删除WAV文件
        /// </summary>
        private void DeleteFile()
        {
            if (System.IO.File.Exists(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "voice\\" + VELTALIX.Exam.BLL.UserLoginBLL.userId + "_1Test.wav"))
            {
                System.IO.File.Delete(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "voice\\" + VELTALIX.Exam.BLL.UserLoginBLL.userId + "_1Test.wav");
            }
            if (System.IO.File.Exists(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + VELTALIX.Exam.BLL.UserLoginBLL.userId + "_" + Global.AnswerExamination.Id + "_CurrentQuestion.txt"))
            {
                System.IO.File.Delete(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + VELTALIX.Exam.BLL.UserLoginBLL.userId + "_" + Global.AnswerExamination.Id + "_CurrentQuestion.txt");
            }
            if (System.IO.File.Exists(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + VELTALIX.Exam.BLL.UserLoginBLL.userId + "_" + Global.AnswerExamination.Id + "_CurrentSubQuestion.txt"))
            {
                System.IO.File.Delete(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + VELTALIX.Exam.BLL.UserLoginBLL.userId + "_" + Global.AnswerExamination.Id + "_CurrentSubQuestion.txt");
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the whole process at once with exit code 0, not just this
            // view.
            Environment.Exit(0);
        }

        /// <summary>
        /// One player serves every toggle button, so opening a new clip replaces whatever was
        /// playing before.
        /// </summary>
        private System.Windows.Media.MediaPlayer player = new System.Windows.Media.MediaPlayer();

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            var obj = sender as ToggleButton;
            if (obj.IsChecked.Value)
            {
                // The other toggles are unchecked first, so only the clicked button shows the
                // playing state.
                ClosePlay(obj);
                // The file name joins the user id and the button's Tag: user id 42 with Tag 3
                // opens voice/42_3.wav as a relative URI.
                player.Open(new Uri(@"voice/" + BLL.UserLoginBLL.userId + "_" + obj.Tag.ToString() + ".wav", UriKind.Relative));
                player.MediaEnded -= Player_MediaEnded;
                player.MediaEnded += Player_MediaEnded;
                player.Play();
            }
            else
            {
                player.Stop();
            }
        }

        /// <summary>
        /// 音乐播放结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Player_MediaEnded(object sender, EventArgs e)
        {
            // The toggles are found by walking the children of lst_Score, and each one is
            // unchecked so no button still looks as if it is playing.
            var objs = ToolHelp.GetChildObjects<ToggleButton>(lst_Score, typeof(ToggleButton));
            objs.ForEach(o => o.IsChecked = false);
        }

        /// <summary>
        /// 关闭正在播放的。选中正在播放的
        /// </summary>
        private void ClosePlay(ToggleButton obj)
        {
            var objs = ToolHelp.GetChildObjects<ToggleButton>(lst_Score, typeof(ToggleButton));
            objs.ForEach(o => o.IsChecked = false);
            obj.IsChecked = true;
        }
    }
}
