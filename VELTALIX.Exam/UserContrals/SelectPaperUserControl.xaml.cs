/*
 * Shows the exam sheets held in Global.Examinations in the lb_Papers list and handles two kinds of
 * click per item. Clicking a paper's border raises OnSelectedPaper with the clicked sheet. If the
 * sheet is neither enabled nor free, a message dialog is shown instead. A 500 ms guard drops
 * repeated clicks. The button opens a modal DetailWindow bound to the sheet after numbering all of
 * its sub-questions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using VELTALIX.Exam.Windows;

namespace VELTALIX.Exam.UserContrals
{
    /// <summary>
    /// SelectPaperUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class SelectPaperUserControl : UserControl
    {
        List<Entity.Examination> Examinations = new List<Entity.Examination>();//试题列表  

        /// <summary>
        /// 选择的试题
        /// </summary>
        public delegate void SelectedPaper(Entity.ExaminationSheet ext);
        /// <summary>
        /// 选择的试题
        /// </summary>
        public event SelectedPaper OnSelectedPaper;

        /// <summary>
        /// 初始化
        /// </summary>
        public SelectPaperUserControl()
        {
            InitializeComponent();
            InitExamination();
            // Setting dt 500 ms in the past lets the very first click pass the guard in
            // Border_MouseDown.
            dt = DateTime.Now.AddMilliseconds(-500);
        }

        /// <summary>
        /// 初始化试题
        /// </summary>
        private void InitExamination()
        {
            lb_Papers.ItemsSource = Global.Examinations;
        }

        DateTime dt;
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks within 500 ms of the last accepted click are ignored, and dt only moves
            // forward when a click gets through.
            if ((DateTime.Now - dt).TotalMilliseconds < 500) return;
            dt = DateTime.Now;
            if (OnSelectedPaper != null)
            {
                // The sheet is the clicked border's item, whatever the list has selected; nothing
                // happens at all when no handler is subscribed.
                var es = (Entity.ExaminationSheet)((FrameworkElement)sender).DataContext;
                if (es.IsEnable == 0 && es.IsFree == 0)
                {
                    MessageWindow win = new MessageWindow(MessageBoxButton.OK);
                    win.Content = "本套试题需要购买才可以使用，是否去购买？";
                    win.ShowDialog();
                }
                else
                    OnSelectedPaper(es);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            var es = (Entity.ExaminationSheet)btn.Tag;
            var win = new VELTALIX.Exam.Windows.DetailWindow();
            // Numbering runs across all big questions and restarts each time the window opens:
            // with 3 and 2 sub-questions the labels are 第1题 to 第5题. Each sub-question also takes
            // its big question's ShowType.
            int index = 1;
            es.BigQuestionlist.ForEach(o => o.SubQuestionList.ForEach(p =>
            {
                p.ShowType = o.ShowType;
                p.SerialNumber = "第" + (index++) + "题";
            }));
            win.DataContext = es;
            win.ShowDialog();
        }
    }
}
