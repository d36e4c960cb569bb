/*
 * Uploads the answers through UploadFileBLL.Upload on a worker task. Back on the UI thread it
 * shows a success or failure message, places a new ExamFinishUserControl in cc_Result and reveals
 * the return button. RefreshScore forwards to that finish control once it exists, and the return
 * button raises OnFinishUpload.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VELTALIX.Exam.BLL;
using VELTALIX.Exam.Common;

namespace VELTALIX.Exam.UserContrals
{
    /// <summary>
    /// 上传答案，显示成绩
    /// </summary>
    public partial class ExamUploadUserControl : UserControl
    {
        public delegate void FinishUpload();
        public event FinishUpload OnFinishUpload;
        private ExamFinishUserControl finish;

        public ExamUploadUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 在后台上传，完成后显示成绩
        /// </summary>
        public void UploadStart()
        {
            Task.Factory.StartNew(() =>
            {
                bool success = false;
                // An exception is logged and counts as a false result, so the UI step still runs
                // and shows the failure text.
                try
                {
                    success = UploadFileBLL.Upload();
                }
                catch (Exception ex)
                {
                    Loger.LogErr(ex);
                }
                // Controls can be changed only on their own thread, so the result goes back
                // through the Dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    tb_State.Text = success ? "答案上传完成" : "答案上传失败，请联系老师";
                    finish = new ExamFinishUserControl();
                    cc_Result.Content = finish;
                    btn_Return.Visibility = Visibility.Visible;
                }));
            });
        }

        /// <summary>
        /// 评分完成后刷新成绩
        /// </summary>
        public void RefreshScore()
        {
            // Before the upload step finishes, finish is null and the call does nothing.
            if (finish != null)
                finish.RefreshData();
        }

        private void btn_Return_Click(object sender, RoutedEventArgs e)
        {
            if (OnFinishUpload != null)
                OnFinishUpload();
        }
    }
}
