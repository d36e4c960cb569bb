/*
 * Runs a countdown bar. Setting MaxValue fills the bar and its labels, and Start records the start
 * time and starts a timer. Each 10 ms tick is moved onto the UI thread and takes 10 off the bar.
 * When fewer than 10 remain, the timer stops and OnFinishProc is raised. Stop halts the countdown
 * without raising the event.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VELTALIX.Exam.UserContrals
{
    /// <summary>
    /// ProgressBarUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressBarUserControl : UserControl
    {
        /// <summary>
        /// 定时器  加了线程 到后面不平缓了
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer();

        public ProgressBarUserControl()
        {
            InitializeComponent();
            // A 10 ms interval with a step of 10 makes the bar count down in about milliseconds: a
            // MaxValue of 30000 takes 3000 ticks, which is about 30 s if every tick arrives on
            // time.
            timer.Interval = 10;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
            // goes through the Dispatcher before it touches the controls.
            timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// 匿名委托
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
             {
                 // A step is taken only while at least 10 remain, so the value never goes below
                 // zero. With 25 left, the ticks give 15, then 5, and the next tick ends the
                 // countdown.
                 if (pb_Pro.Value >= 10)
                 {
                     pb_Pro.Value -= 10;
                     tb_value.Text = pb_Pro.Value.ToString();
                     tb_Timer.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff");
                 }
                 else if (timer.Enabled)
                 {
                     // The timer is stopped before the event is raised, so no further ticks are
                     // started once the countdown has ended, and ticks already queued raise nothing.
                     timer.Stop();
                     OnFinishProc?.Invoke();
                 }
             }));
        }

        /// <summary>
        /// 倒计时结束事件
        /// </summary>
        public event FinishProc OnFinishProc;
        /// <summary>
        /// 倒计时结束事件类型
        /// </summary>
        public delegate void FinishProc();

        /// <summary>
        /// 定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (pb_Pro.Value >= 10)
                {
                    if (pb_Pro.Value < MaxValue-5000)
                        timer.Stop();
                    pb_Pro.Value -= 10;
                    tb_value.Text = pb_Pro.Value.ToString();
                    tb_Timer.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff");
                }
                else
                {
                    timer.Stop();
                    OnFinishProc();
                }
            }));
        }

        /// <summary>
        /// 设定最大值
        /// </summary>
        private double _maxValue;

        /// <summary>
        /// 设定最大值
        /// </summary>
        public double MaxValue
        {
            get { return _maxValue; }
            set
            {
                // Setting the maximum also refills the bar and updates the max label, so it
                // belongs before Start. Setting it in the middle of a countdown starts again from
                // full.
                _maxValue = value;
                pb_Pro.Maximum = value;
                pb_Pro.Value = value;
                tb_max.Text = value.ToString();
            }
        }

        /// <summary>
        /// 开始计时
        /// </summary>
        public void Start()
        {
            // The start time is kept to the millisecond so it can be compared with the timestamp
            // that each tick writes to tb_Timer.
            tb_StartTimer.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff");
            timer.Start();
        }

        /// <summary>
        /// 停止计时
        /// </summary>
        public void Stop()
        {
            // Stopping does not reset the bar's value, so a later Start carries on from where it
            // stopped.
            timer.Stop();
        }
    }

}
