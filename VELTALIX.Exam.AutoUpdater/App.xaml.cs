/*
 * Stores the command-line arguments in a static field at startup, so any other code can read them.
 */
using System.Windows;

namespace VELTALIX.Exam.AutoUpdater
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {

        public static string[] Args;
        protected override void OnStartup(StartupEventArgs e)
        {
            Args = e.Args;
            base.OnStartup(e);
        }
    }
}
