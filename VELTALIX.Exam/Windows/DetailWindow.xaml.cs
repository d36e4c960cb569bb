/*
 * Window with no logic beyond loading its XAML layout.
 */
using System.Windows;

namespace VELTALIX.Exam.Windows
{
    /// <summary>
    /// 试卷详情，DataContext 为 ExaminationSheet
    /// </summary>
    public partial class DetailWindow : Window
    {
        public DetailWindow()
        {
            InitializeComponent();
        }
    }
}
