/*
 * Checks that a student number and password were typed, then calls UserLoginBLL.Login; on success
 * it opens MainWindow and closes itself. Otherwise it shows the server's message, or a network
 * message after logging the exception, in a modal MessageWindow.
 */
using System;
using System.Windows;
using VELTALIX.Exam.BLL;
using VELTALIX.Exam.Common;

namespace VELTALIX.Exam
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        private void btn_Login_Click(object sender, RoutedEventArgs e)
        {
            string message;
            if (string.IsNullOrEmpty(tb_StudentNo.Text) || string.IsNullOrEmpty(tb_Password.Text))
            {
                message = "请输入学号和密码！";
            }
            else
            {
                try
                {
                    var response = UserLoginBLL.Login(tb_StudentNo.Text, tb_Password.Text);
                    if (response.Success)
                    {
                        // MainWindow casts Global.LoginUser to ClientUserInfo in its constructor,
                        // so it is opened only after Login reports success; the return skips the
                        // message dialog.
                        new MainWindow().Show();
                        this.Close();
                        return;
                    }
                    message = response.Message;
                }
                catch (Exception ex)
                {
                    Loger.LogErr(ex);
                    message = "登录失败，请检查网络后再试！";
                }
            }
            MessageWindow win = new MessageWindow(MessageBoxButton.OK);
            win.Content = message;
            win.ShowDialog();
        }
    }
}
