/*
 * Shows a modal message: the caller picks the buttons, sets Content to the text and calls
 * ShowDialog, and the OK handler sets DialogResult to true.
 */
using System.Windows;

namespace VELTALIX.Exam
{
    /// <summary>
    /// 消息框：调用方把文字赋给 Content 后 ShowDialog
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow(MessageBoxButton button)
        {
            InitializeComponent();
            // With MessageBoxButton.OK the cancel button is collapsed; any other choice leaves it
            // as the XAML defines it.
            if (button == MessageBoxButton.OK)
                btn_Cancel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 消息文字（不替换窗口自身的按钮）
        /// </summary>
        public new string Content
        {
            // Content hides Window.Content with new, so assigning it fills the text block and
            // leaves the window's own layout and buttons in place.
            get { return tb_Message.Text; }
            set { tb_Message.Text = value; }
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return true.
            DialogResult = true;
        }
    }
}
