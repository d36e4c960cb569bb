/*
 * Runs one timed exam item in a WPF user control. The CurrentQuestions setter copies a big
 * question and binds it, and Start plays the direction audio and starts a one-second
 * DispatcherTimer. DispatcherTimer_Tick counts the progress bar down and, each time it reaches
 * zero, moves to the next phase by switching a set of boolean flags. The phases are reading of
 * directions, preparation, question audio, a 3-2-1 picture countdown for speaking items, and then
 * answer or recording time, after which SubmitAnswer stores the answers and OnFinishExam is
 * raised. AnswerScore scores each answer on a background task into the shared
 * Global.AnswerExamination sheet and raises OnFinishScore. Start and every tick read
 * CurrentQuestions, so the property has to be set before Start is called.
 */
using VELTALIX.Exam.BLL;
using VELTALIX.Exam.Common;
using VELTALIX.Exam.Controls;
using VELTALIX.Exam.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VELTALIX.Exam.UserContrals
{
    /// <summary>
    /// ExamContentUserContral.xaml 的交互逻辑
    /// </summary>
    public partial class ExamContentUserContral : UserControl
    {
        /// <summary>
        /// One-second timer whose Tick handler runs the whole phase sequence; pb_Timer.Value is its
        /// countdown, so every phase starts by setting the bar's Maximum and Value to its length in
        /// seconds.
        /// </summary>
        System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        System.Windows.Threading.DispatcherTimer ReadyTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// 正在读题时间
        /// </summary>
        bool ReadPartTime =false;
        /// <summary>
        /// 准备时间
        /// </summary>
        bool WaitPariTime = false;
        /// <summary>
        /// 亮蓝完成可以说了开始计算答题时间
        /// </summary>
        bool IsSpeakTime = false;
        /// <summary>
        /// 题目阅读完成等待时间
        /// </summary>
        bool WaitTime = false;
        /// <summary>
        /// 开始读题
        /// </summary>
        bool ReadConten = false;
        /// <summary>
        /// 录音时间
        /// </summary>
        bool WaitWrite = false;
        /// <summary>
        /// 录音次数
        /// </summary>
        int count = 1;
        /// <summary>
        /// 播放器
        /// </summary> 
        System.Windows.Media.MediaPlayer player = new System.Windows.Media.MediaPlayer();
        /// <summary>
        /// Raised when the item ends: after the answers are submitted at the end of answer time, or
        /// at once when the question has no sub-questions.
        /// </summary>
        public event FinishExam OnFinishExam;
        /// <summary>
        /// Raised from AnswerScore's background task after each score update, so handlers run off
        /// the UI thread.
        /// </summary>
        public event FinishScore OnFinishScore;
        public delegate void FinishExam();//定义代理..提交答案
        public delegate void FinishScore();//定义代理..检查答案
        /// <summary>
        /// IndexBig selects the big question in Global.AnswerExamination.BigQuestionlist that
        /// scores are written to; IndexSmall selects the sub-question in SubQuestionList that this
        /// control shows and records for types 3 and 4.
        /// </summary>
        private int IndexBig = 0;
        private int IndexSmall = 0;
        /// <summary>
        /// Recorder for speaking items; a new SoundRecord replaces it at each recording start, and
        /// it is set to null after it is stopped.
        /// </summary>
        public SoundRecord record;
        public ExamContentUserContral(int big, int small)
        {
            IndexBig = big;//标识
            IndexSmall = small;
            InitializeComponent();
        }
        private BigQuestionSeet _currentQuestions;
        public BigQuestionSeet CurrentQuestions
        {
            get { return _currentQuestions; }
            // ShowType decides how the question is bound. Types 1 and 2 bind the whole question,
            // and type 4 binds a single sub-question. Type 3 binds the whole question and also
            // fills the speaking controls by hand. For any other ShowType the backing field is
            // left unchanged and nothing is bound.
            set
            {
                BigQuestionSeet shows = new BigQuestionSeet();
                if (value.ShowType == 1 || value.ShowType == 2)
                {
                    _currentQuestions = Utility.Clone<BigQuestionSeet>(value);
                    this.DataContext = _currentQuestions;
                }
                else if (value.ShowType == 4)//单词图片选择
                {
                    shows = Utility.Clone<BigQuestionSeet>(value);
                    _currentQuestions = Utility.Clone<BigQuestionSeet>(value);
                    // The bound copy keeps only the sub-question at IndexSmall, while
                    // _currentQuestions keeps the full list that SubmitAnswer and the tick handler
                    // index into; with IndexSmall 2, for example, the view shows only the third
                    // sub-question.
                    shows.SubQuestionList = new List<SubQuestion>();
                    shows.SubQuestionList.Add(_currentQuestions.SubQuestionList[IndexSmall]);
                    this.DataContext = shows;
                }
                else if (value.ShowType == 3)//单词和口语*分开递进
                {
                    _currentQuestions = Utility.Clone<BigQuestionSeet>(value);
                    this.DataContext = _currentQuestions;
                    // With an empty list the speaking controls stay blank; otherwise IndexSmall
                    // must be less than Count or the indexing below throws.
                    if (_currentQuestions.SubQuestionList.Count > 0)
                    {
                        tb_content.Text = _currentQuestions.SubQuestionList[IndexSmall].QuestionContent;
                        // Prompts shorter than 30 characters are shown at font size 30; longer
                        // ones keep the size set in the markup.
                        if (!string.IsNullOrEmpty(_currentQuestions.SubQuestionList[IndexSmall].QuestionContent))
                            if (_currentQuestions.SubQuestionList[IndexSmall].QuestionContent.Length < 30)
                                tb_content.FontSize = 30;
                        // The image path must be an absolute URI; the speaking image and the
                        // content image both get the same picture.
                        if (!string.IsNullOrEmpty(_currentQuestions.SubQuestionList[IndexSmall].QuestionIamge))
                        {
                            img_Speak.Source = new BitmapImage(new Uri(_currentQuestions.SubQuestionList[IndexSmall].QuestionIamge, UriKind.Absolute));
                            img_Content.Source = new BitmapImage(new Uri(_currentQuestions.SubQuestionList[IndexSmall].QuestionIamge, UriKind.Absolute));
                        }

                        tb_SpeakTip.Text = _currentQuestions.SubQuestionList[IndexSmall].ContentDescription;
                        // The speaking text box gets the prompt only when there is also an image;
                        // items without an image show the prompt only in tb_content.
                        if (!string.IsNullOrEmpty(_currentQuestions.SubQuestionList[IndexSmall].QuestionIamge))
                        {
                            tb_SpeakContent.Text = _currentQuestions.SubQuestionList[IndexSmall].QuestionContent;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 开始答题
        /// </summary>
        public void Start()
        {
            // Exceptions here are only logged; if one occurs before the timer is started, no phase
            // runs.
            try
            {
                gd_SpeakImg.Visibility = Visibility.Hidden;
                // Each call attaches the handler again, so Start should be called once per control
                // instance.
                dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);//绑定一事件处理程序
                PlayHelper play = new PlayHelper();

                // Whole-question types, and the first sub-question of the other types, begin with
                // the direction audio. Its length in seconds from ToolHelp.GetTimeByFile becomes
                // the countdown, so the reading phase lasts as long as the recording.
                if (CurrentQuestions.ShowType == 1 || CurrentQuestions.ShowType == 2)
                {
                    if (!string.IsNullOrEmpty(CurrentQuestions.DirectionAudio))
                    {
                        int time = ToolHelp.GetTimeByFile(CurrentQuestions.DirectionAudio);
                        player.Open(new Uri(CurrentQuestions.DirectionAudio, UriKind.Absolute));
                        player.Play();
                        pb_Timer.Maximum = time;
                        pb_Timer.Value = time;
                    }
                    ReadPartTime = true;//指示读题时间
                }
                else
                {
                    // Later sub-questions skip the directions and go straight to their own
                    // preparation countdown, with WaitTime set.
                    if (IndexSmall == 0)
                    {
                        // Without direction audio the bar is left as it is, so the reading phase
                        // ends on the first tick that finds it at zero.
                        if (string.IsNullOrEmpty(CurrentQuestions.DirectionAudio))
                            ReadPartTime = true;//指示读题时间
                        else
                        {
                            if (!string.IsNullOrEmpty(CurrentQuestions.DirectionAudio))
                            {
                                int time = ToolHelp.GetTimeByFile(CurrentQuestions.DirectionAudio);
                                player.Open(new Uri(CurrentQuestions.DirectionAudio, UriKind.Absolute));
                                player.Play();
                                pb_Timer.Maximum = time;
                                pb_Timer.Value = time;
                            }
                            ReadPartTime = true;//指示读题时间
                        }
                    }
                    else
                    {
                        //开启倒计时进行准备时间(单词选择)
                        pb_Timer.Maximum = CurrentQuestions.SubQuestionList[IndexSmall].PrepareTime;
                        pb_Timer.Value = CurrentQuestions.SubQuestionList[IndexSmall].PrepareTime;
                        WaitTime = true;
                        //只单词展示
                        if (CurrentQuestions.ShowType == 4)
                        {
                            gd_Select.Visibility = Visibility.Visible;
                            gd_pic.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            gd_Speak.Visibility = Visibility.Visible;
                            //听力
                            if (CurrentQuestions.QuestionType == 3)
                            {
                                // For QuestionType 3 the picture panel takes the place of the
                                // choice panel and the list during preparation.
                                sp_Select.Visibility = Visibility.Hidden;
                                lst_Speak.Visibility = Visibility.Hidden;
                                gd_SpeakImg.Visibility = Visibility.Visible;
                            }
                        }

                    }
                }
                dispatcherTimer.Interval = new TimeSpan(0, 0, 1);//定义1秒的定时器
                dispatcherTimer.Start();//开始计时
            }
            catch (Exception ex)
            {
                Loger.LogErr(ex);
            }
        }
        //一旦超过所定义的时间时发生事件
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            //如果时间没超过定义的时间，则计时器继续
            if (pb_Timer.Value > 0)
            {
                // Each tick first lowers the bar, and the branches below mostly relabel it for the
                // current phase; the move to the next phase happens in the else part on the tick
                // after the bar reaches zero.
                pb_Timer.Value--;
                //开始答题时间开始
                if (WaitWrite)
                {
                    sp_Speak.Visibility = Visibility.Hidden;
                    tb_Timer.Visibility = Visibility.Hidden;
                    tb_Timer.Visibility = Visibility.Visible;
                    // count is raised before each recording starts. The first recording therefore
                    // runs with count 2 and shows the plain label, and a second attempt (count 3)
                    // is labelled as re-recording.
                    if (CurrentQuestions.ShowType == 3)
                    {
                        if (count > 2)
                            tb_Timer.Text = "重新录音时间 " + pb_Timer.Value;
                        else
                            tb_Timer.Text = "录音时间 " + pb_Timer.Value;
                    }
                    else
                    {
                        tb_Timer.Text = "答题时间 " + pb_Timer.Value;
                    }
                    //作答时间结束时候
                    if (pb_Timer.Value == 0)
                    {
                        // When recording time reaches zero, the recorder is stopped here, one tick
                        // before the else branch submits the answer.
                        if (CurrentQuestions.ShowType == 3 && null != record)
                        {
                            try
                            {
                                if (null != record)
                                {
                                    record.RecStop();
                                    record = null;
                                }
                            }
                            catch (Exception)
                            {
                                if (null != record)
                                {
                                    try
                                    {
                                        record.RecStop();
                                        record = null;
                                    }
                                    catch
                                    {
                                        System.GC.Collect();
                                    }

                                }
                                // If stopping failed and fewer than three recordings have started,
                                // the item goes back to a four-second countdown showing the "3"
                                // image and returns without going further.
                                if (count < 4)
                                {
                                    ReadConten = true;
                                    pb_Timer.Value = 4;
                                    pb_Timer.Maximum = 4;
                                    img_Count.Source = new BitmapImage(new Uri(@"/Res/Main/3.png", UriKind.Relative));
                                    return;
                                }
                            }
                        }
                    }
                }
                //等待答题时间和读题时间
                else if (WaitTime || WaitPariTime)
                {
                    // Both preparation stages, including the extra speaking preparation, show the
                    // same "prepare time" label.
                    tb_Timer.Visibility = Visibility.Visible;
                    tb_Timer.Text = "准备时间 " + pb_Timer.Value;
                }
                //开启亮蓝读题时间
                else if (IsSpeakTime)
                {
                    tb_Timer.Visibility = Visibility.Visible;
                    tb_Timer.Text = "读题时间 " + pb_Timer.Value;
                }
                //直接读题时间
                else if (ReadConten)
                {
                    // Speaking items show a picture countdown instead of a numeric label. Starting
                    // from 3, the tick that lowers the bar to 2 shows 2.png and the one that
                    // lowers it to 1 shows 1.png. At 0, any open recorder is stopped and the
                    // di.wav beep plays; on the next tick the else branch starts recording.
                    if (CurrentQuestions.ShowType == 3)
                    {
                        sp_Speak.Visibility = Visibility.Visible;
                        if (pb_Timer.Value == 2)
                        {
                            img_Count.Source = new BitmapImage(new Uri(@"/Res/Main/2.png", UriKind.Relative));
                        }
                        else if (pb_Timer.Value == 1)
                        {
                            img_Count.Source = new BitmapImage(new Uri(@"/Res/Main/1.png", UriKind.Relative));
                        }
                        else if (pb_Timer.Value == 0)
                        {
                            try
                            {
                                if (null != record)
                                {
                                    try
                                    {
                                        record.RecStop();
                                        record = null;
                                    }
                                    catch
                                    {
                                        System.GC.Collect();
                                    }
                                }
                                sp_Speak.Visibility = Visibility.Hidden;
                                // The beep file is read from LocalResource under the application
                                // base directory.
                                player.Open(new Uri(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"LocalResource\di.wav", UriKind.Absolute));
                                player.Play();
                            }
                            catch (Exception)
                            {
                                System.GC.Collect();
                            }
                        }

                    }
                    else
                    {
                        // Other types show the question-audio time as a numeric reading label.
                        tb_Timer.Visibility = Visibility.Visible;
                        tb_Timer.Text = "读题时间 " + pb_Timer.Value;

                    }
                }


            }
            //如果时间超过所定义的时间，停止计时器即停止阅读
            else
            {
                //时候已经读完全部题目
                if (CurrentQuestions.SubQuestionList.Count < 1)
                {
                    // An empty sub-question list ends the item at once, without submitting
                    // anything.
                    dispatcherTimer.Stop();
                    OnFinishExam.Invoke();
                    return;
                }
                tb_Timer.Visibility = Visibility.Hidden;
                //读题时间结束
                if (ReadPartTime)
                {
                    // At the end of the directions, each show type sets its preparation length and
                    // reveals its answer panel. Types 1 and 2 use the big question's PrepareTime,
                    // and type 4 uses the sub-question's.
                    if (CurrentQuestions.ShowType == 1)
                    {
                        pb_Timer.Maximum = CurrentQuestions.PrepareTime;
                        pb_Timer.Value = CurrentQuestions.PrepareTime;
                        gd_Speak.Visibility = Visibility.Hidden;
                        gd_Select.Visibility = Visibility.Visible;
                        WaitTime = true;
                    }
                    else if (CurrentQuestions.ShowType == 4)
                    {
                        pb_Timer.Maximum = CurrentQuestions.SubQuestionList[IndexSmall].PrepareTime;
                        pb_Timer.Value = CurrentQuestions.SubQuestionList[IndexSmall].PrepareTime;
                        gd_Speak.Visibility = Visibility.Hidden;
                        gd_Select.Visibility = Visibility.Visible;
                        WaitTime = true;
                    }
                    else if (CurrentQuestions.ShowType == 2)
                    {
                        pb_Timer.Maximum = CurrentQuestions.PrepareTime;
                        pb_Timer.Value = CurrentQuestions.PrepareTime;
                        gd_Speak.Visibility = Visibility.Hidden;
                        gd_FillIn.Visibility = Visibility.Visible;
                        WaitTime = true;
                    }
                    else if (CurrentQuestions.ShowType == 3)
                    {

                        // The first item of a QuestionType 3 speaking set gets an extra
                        // preparation stage, showing lst_Speak and using the big question's
                        // PrepareTime. The WaitPariTime branch below then runs the sub-question's
                        // own preparation.
                        if (CurrentQuestions.QuestionType == 3 && IndexSmall == 0)
                        {
                            pb_Timer.Maximum = CurrentQuestions.PrepareTime;
                            pb_Timer.Value = CurrentQuestions.PrepareTime;
                            WaitPariTime = true;
                            lst_Speak.Visibility = Visibility.Visible;
                            gd_SpeakImg.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            pb_Timer.Maximum = CurrentQuestions.SubQuestionList[IndexSmall].PrepareTime;
                            pb_Timer.Value = CurrentQuestions.SubQuestionList[IndexSmall].PrepareTime;
                            WaitTime = true;
                        }

                        sp_Select.Visibility = Visibility.Hidden;
                        gd_Speak.Visibility = Visibility.Visible;


                    }
                    gd_pic.Visibility = Visibility.Visible;
                    ReadPartTime = false;//指示读题时间

                }
                //口语准备时间结束
                else if (WaitPariTime)
                {
                    // Second preparation stage: the list is swapped for the picture, and WaitTime
                    // follows using the sub-question's PrepareTime.
                    pb_Timer.Maximum = CurrentQuestions.SubQuestionList[IndexSmall].PrepareTime;
                    pb_Timer.Value = CurrentQuestions.SubQuestionList[IndexSmall].PrepareTime;
                    if (CurrentQuestions.QuestionType == 3)
                        gd_SpeakImg.Visibility = Visibility.Visible;
                    lst_Speak.Visibility = Visibility.Hidden;
                    WaitPariTime = false;
                    WaitTime = true;
                }
                //文章读题时间结束
                else if (WaitTime)
                {
                    // After preparation the question audio plays and its length becomes the
                    // countdown. Speaking items go to IsSpeakTime so that the 3-2-1 countdown
                    // follows; other items go straight to ReadConten and then to answer time. If
                    // there is no audio, the bar stays at zero and the next tick moves on.
                    WaitTime = false;
                    if (CurrentQuestions.ShowType == 3)
                    {
                        IsSpeakTime = true;
                    }
                    else
                    {
                        ReadConten = true;//指示开始读题
                    }

                    PlayHelper play = new PlayHelper();
                    // Type 1 plays one audio for the whole question; the other types play the
                    // current sub-question's audio.
                    if (CurrentQuestions.ShowType == 1)
                    {
                        if (!string.IsNullOrEmpty(CurrentQuestions.SubQuestionAudio))
                        {
                            int time = ToolHelp.GetTimeByFile(CurrentQuestions.SubQuestionAudio);
                            player.Open(new Uri(CurrentQuestions.SubQuestionAudio, UriKind.Absolute));
                            pb_Timer.Maximum = time;
                            pb_Timer.Value = time;
                            player.Play();
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CurrentQuestions.SubQuestionList[IndexSmall].QuestionAudio))
                        {
                            int time = ToolHelp.GetTimeByFile(CurrentQuestions.SubQuestionList[IndexSmall].QuestionAudio);
                            player.Open(new Uri(CurrentQuestions.SubQuestionList[IndexSmall].QuestionAudio, UriKind.Absolute));
                            pb_Timer.Maximum = time;
                            pb_Timer.Value = time;
                            player.Play();
                        }
                    }
                }
                //亮蓝读题时间
                else if (IsSpeakTime)
                {
                    // Three-second countdown before recording, shown by the ReadConten code in the
                    // upper part of this handler.
                    pb_Timer.Maximum = 3;
                    pb_Timer.Value = 3;
                    IsSpeakTime = false;
                    ReadConten = true;
                    tb_Timer.Text = "";
                    sp_Speak.Visibility = Visibility.Visible;
                    img_Count.Source = new BitmapImage(new Uri(@"/Res/Main/3.png", UriKind.Relative));
                }
                //直接读题时间
                else if (ReadConten)
                {
                    // For whole-question types, answer time is the sum of every sub-question's
                    // RecordTime; three sub-questions of 10, 10 and 15 seconds give 35 seconds.
                    if (CurrentQuestions.ShowType == 1 || CurrentQuestions.ShowType == 2)
                    {
                        pb_Timer.Maximum = CurrentQuestions.SubQuestionList.Sum(o => o.RecordTime);
                        pb_Timer.Value = CurrentQuestions.SubQuestionList.Sum(o => o.RecordTime);
                    }
                    else
                    {
                        if (CurrentQuestions.QuestionType == 3)
                            gd_SpeakImg.Visibility = Visibility.Visible;
                        lst_Speak.Visibility = Visibility.Hidden;
                        sp_Speak.Visibility = Visibility.Hidden;
                        pb_Timer.Maximum = CurrentQuestions.SubQuestionList[IndexSmall].RecordTime;
                        pb_Timer.Value = CurrentQuestions.SubQuestionList[IndexSmall].RecordTime;
                        if (CurrentQuestions.ShowType == 3)
                        {
                            try
                            {

                                // Any recorder still open is stopped before a new one is created,
                                // so only one SoundRecord is held at a time.
                                if (null != record)
                                {
                                    try
                                    {
                                        record.RecStop();
                                        record = null;
                                    }
                                    catch
                                    {
                                        record.RecStop();
                                        record = null;
                                        System.GC.Collect();
                                    }
                                }
                                // count tracks recording attempts, starting from 1, and feeds both
                                // the re-record label and the retry limit.
                                count++;
                                // The recording is named userId_subQuestionId.wav, the same name
                                // SpeakAnswerScore later reads under voice/.
                                record = new SoundRecord();
                                //获取录音文件
                                record.SetFileName(UserLoginBLL.userId + "_" + CurrentQuestions.SubQuestionList[IndexSmall].Id + ".wav");
                                //开始录音
                                record.RecStart();
                            }
                            catch (Exception)
                            {
                                // If starting the recorder fails and fewer than three attempts
                                // have been made, the 3-2-1 countdown repeats from 3 and answer
                                // time is not entered yet; once the limit is reached, the item
                                // continues into answer time.
                                System.GC.Collect();
                                if (count < 4)
                                {
                                    ReadConten = true;
                                    pb_Timer.Value = 3;
                                    sp_Speak.Visibility = Visibility.Visible;
                                    img_Count.Source = new BitmapImage(new Uri(@"/Res/Main/3.png", UriKind.Relative));
                                    return;
                                }
                            }
                        }
                    }
                    ReadConten = false;
                    WaitWrite = true;//开启作答时间
                }
                //作答时间结束
                else if (WaitWrite)
                {
                    // At the end of answer time the answers are submitted, any error is only
                    // logged, and the item finishes with the timer stopped either way.
                    tb_Timer.Visibility = Visibility.Hidden;
                    WaitWrite = false;
                    try
                    {
                        SubmitAnswer();
                    }
                    catch (Exception ex)
                    {
                        Loger.LogErr(ex);
                    }
                    //回归答题确定时间执行
                    dispatcherTimer.Stop();
                    OnFinishExam.Invoke();
                }
            }
        }
        /// <summary>
        /// Reads the answers from the visual children of the answer panels, records them through
        /// UploadFileBLL and starts one AnswerScore task per answer, so it must run while those
        /// panels have their items generated.
        /// </summary>
        private void SubmitAnswer()
        {
            //提交答案
            if (CurrentQuestions.ShowType == 1 || CurrentQuestions.ShowType == 4)
            {
                // Choice items: each ListBox under lb_Select holds one sub-question, with its Id
                // in the Tag. The answer is the first character of the checked box's content, so a
                // box labelled "B. apple" gives "B"; it is an empty string when nothing is
                // checked.
                List<ListBox> boxs = ToolHelp.GetChildObjects<ListBox>(lb_Select, typeof(ListBox));
                boxs.ForEach(o =>
                {
                    AnswerModel model = o.ItemsSource as AnswerModel;
                    List<CheckBox> boxs1 = ToolHelp.GetChildObjects<CheckBox>(o, typeof(CheckBox));
                    string selectValue = "";
                    boxs1.ForEach(p =>
                    {
                        if (p.IsChecked == true)
                        {
                            selectValue = p.Content.ToString().Substring(0, 1);
                        }
                    });
                    UploadFileBLL.AddAnswer(o.Tag.ToString(), 1, selectValue);
                    // First throws when no sub-question Id matches the Tag.
                    var sub = CurrentQuestions.SubQuestionList.First(m => m.Id.ToString() == o.Tag.ToString());
                    AnswerScore(selectValue, sub, sub.RightAnswer);
                });
            }
            else if (CurrentQuestions.ShowType == 2)
            {
                // Fill-in items have one TextBox per blank. Each blank is scored with its 1-based
                // position as index, and the texts are stored together joined by "#"; blanks "cat"
                // and "dog" give "cat#dog".
                List<TextBox> boxs = ToolHelp.GetChildObjects<TextBox>(lb_FillIn, typeof(TextBox));
                // The combined fill-in answer is stored under the sub-question at IndexSmall.
                var subModel = CurrentQuestions.SubQuestionList.Where(m => m.Id == CurrentQuestions.SubQuestionList[IndexSmall].Id).FirstOrDefault();
                List<string> textlist = new List<string>();
                boxs.ForEach(o =>
                {

                    textlist.Add(o.Text);
                    var sub = CurrentQuestions.SubQuestionList.First(m => m.Id.ToString() == o.Tag.ToString());
                    AnswerScore(o.Text, sub, sub.RightAnswer, textlist.Count);
                });
                UploadFileBLL.AddAnswer(subModel.Id.ToString(), 2, string.Join("#", textlist));
            }
            else
            {
                // Speaking items store only the sub-question reference; their score comes from the
                // recording, inside AnswerScore.
                UploadFileBLL.AddAnswerSpeak(CurrentQuestions.SubQuestionList[IndexSmall].Id.ToString(), 3);
                AnswerScore("", CurrentQuestions.SubQuestionList[IndexSmall]);
            }

        }
        /// <summary>
        /// 控制只能单选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Makes each ListBox single-choice: when a box is checked, every other CheckBox in the
            // same ListBox is cleared, which lets SubmitAnswer read a single letter.
            CheckBox box = sender as CheckBox;
            ListBox box2 = ToolHelp.GetParentObject<ListBox>(sender as DependencyObject, "");
            //实际单次
            {
                List<CheckBox> boxs1 = ToolHelp.GetChildObjects<CheckBox>(box2, typeof(CheckBox));
                boxs1.Remove(box);
                boxs1.ForEach(o =>
                {
                    o.IsChecked = false;
                });
            }
        }
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// 得分
        /// </summary>
        /// <param name="answer">答案</param>
        /// <param name="model">题目</param>
        /// <param name="right">真实答案</param>
        /// <param name="index">序列-空选择</param>
        public void AnswerScore(string answer, SubQuestion model, string right = "", int index = 0)
        {
            // Scoring runs on a thread-pool task, so speech recognition and the Gearman call stay
            // off the UI thread. It writes into the shared answer-sheet entry that has the same
            // sub-question Id under IndexBig.
            Task.Factory.StartNew(() =>
            {
                var scoredQuestion = Global.AnswerExamination.BigQuestionlist[IndexBig].SubQuestionList.Where(o => o.Id == model.Id).FirstOrDefault();
                // Locking the sub-question object keeps concurrent tasks for the same question,
                // such as several blanks, from interleaving their updates.
                lock (scoredQuestion)
                {
                    if (scoredQuestion.scoreAnswer == null)
                        scoredQuestion.scoreAnswer = new ScoreAnswer();
                    scoredQuestion.scoreAnswer.QuestionId = model.Id;
                    scoredQuestion.scoreAnswer.AnswerType = CurrentQuestions.ShowType;
                    scoredQuestion.scoreAnswer.QuestionString = answer;
                    scoredQuestion.scoreAnswer.RealQuestionString = right;
                    if (CurrentQuestions.ShowType == 3)
                    {

                        // The speaking score is the fraction from SpeakAnswerScore times the
                        // question's Score; 0.8 times 5 gives 4.
                        scoredQuestion.scoreAnswer.Score = SpeakAnswerScore() * model.Score;
                    }
                    else if (CurrentQuestions.ShowType == 2)
                    {
                        // Each blank keeps one entry keyed by its index, and an earlier entry with
                        // the same index is replaced, so submitting twice does not double the
                        // total.
                        if (scoredQuestion.scoreAnswer.QuestionFillIn == null)
                            scoredQuestion.scoreAnswer.QuestionFillIn = new List<ScoreAnswer>();
                        ScoreAnswer answer1 = new ScoreAnswer();
                        answer1.QuestionId = model.Id;
                        answer1.AnswerType = CurrentQuestions.ShowType;
                        answer1.Index = index;
                        answer1.QuestionString = answer;
                        answer1.RealQuestionString = right;
                        answer1.Score = GetScore(model.Score, answer, right);
                        scoredQuestion.scoreAnswer.QuestionFillIn.RemoveAll(o => o.Index == index);
                        scoredQuestion.scoreAnswer.QuestionFillIn.Add(answer1);
                        // The question score is the sum of the blank scores, and the stored string
                        // is rebuilt in index order. Blank 1 "cat" correct and worth 2, plus blank
                        // 2 "dgo" wrong, give Score 2 and "cat#dgo".
                        scoredQuestion.scoreAnswer.Score = scoredQuestion.scoreAnswer.QuestionFillIn.Sum(o => o.Score);
                        scoredQuestion.scoreAnswer.QuestionString = string.Join("#", scoredQuestion.scoreAnswer.QuestionFillIn.OrderBy(p => p.Index).Select(p => p.QuestionString).ToArray());
                    }
                    else
                    {
                        // Choice items compare against the sub-question's RightAnswer and score
                        // all or nothing.
                        scoredQuestion.scoreAnswer.Score = GetScore(model.Score, answer, model.RightAnswer);
                    }
                }
                // Raised outside the lock on the worker thread; handlers that touch WPF controls
                // must go through the Dispatcher.
                OnFinishScore.Invoke();
            });
        }
        /// <summary>
        /// 亮蓝口语得分
        /// </summary>
        /// <returns></returns>
        public decimal SpeakAnswerScore()
        {
            // Turns the saved recording into text and returns a fraction of the full mark. A
            // failed or empty recognition, or any exception, gives 0, and the recognized text and
            // score are logged every time.
            decimal score = 0;
            string reg = "";
            try
            {
                //录音超过15秒走百度识别
                if (CurrentQuestions.SubQuestionList[IndexSmall].RecordTime > 15)
                {
                    // Items allowing more than 15 seconds of recording go to BaiduSpeechToText,
                    // and shorter ones go to SpeechLib; both read voice/userId_subQuestionId.wav.
                    BaiduResult result = BaiduSpeech.BaiduSpeechToText("voice/" + UserLoginBLL.userId + "_" + CurrentQuestions.SubQuestionList[IndexSmall].Id + ".wav");
                    if (result == null)
                    {
                        score = 0;
                    }
                    else if (result.err_msg == "success.")
                    {
                        // Only the first recognition candidate is used.
                        if (result.result.Count > 0)
                            reg = result.result[0];
                    }
                    else
                    {
                        score = 0;
                    }
                    if (!string.IsNullOrEmpty(reg))
                    {
                        {
                            // QuestionType 3 and 5 accept several reference answers separated by
                            // "#" and are scored by GetScoreBysubjective. Other types compare
                            // upper-cased text through PingFen and scale the result by 0.01, so a
                            // result of 80 becomes 0.8.
                            if (CurrentQuestions.QuestionType == 3 || CurrentQuestions.QuestionType == 5)
                            {
                                score = GetScoreBysubjective(CurrentQuestions.SubQuestionList[IndexSmall].RightAnswer.Split('#'), reg);
                            }
                            else
                            {

                                score = 0.01M * (PingFen.GetScoreBySpeech(CurrentQuestions.SubQuestionList[IndexSmall].RightAnswer.ToUpper(), reg.ToUpper()));
                            }
                        }
                    }
                }
                else
                {
                    BingResult result = SpeechLib.SpeechToText("voice/" + UserLoginBLL.userId + "_" + CurrentQuestions.SubQuestionList[IndexSmall].Id + ".wav");
                    if (result == null)
                    {
                        score = 0;
                    }
                    else if (result.RecognitionStatus == "Success")
                    {
                        // The Lexical form of the first NBest entry is taken as the recognized
                        // text.
                        reg = result.NBest.FirstOrDefault().Lexical;
                    }
                    else
                    {
                        score = 0;
                    }
                    if (!string.IsNullOrEmpty(reg))
                    {
                        {
                            if (CurrentQuestions.QuestionType == 3 || CurrentQuestions.QuestionType == 5)
                            {
                                score = GetScoreBysubjective(CurrentQuestions.SubQuestionList[IndexSmall].RightAnswer.Split('#'), reg);
                            }
                            else
                            {

                                score = 0.01M * (PingFen.GetScoreBySpeech(CurrentQuestions.SubQuestionList[IndexSmall].RightAnswer.ToUpper(), reg.ToUpper()));
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                score = 0;
                Loger.LogErr(ex);
            }

            Loger.LogErr("解析的英文" + reg + "  得分" + score);

            return score;
        }
        /// <summary>
        /// All-or-nothing match that ignores spaces and letter case: "New York" against "newyork"
        /// returns the full score, and anything else returns 0.
        /// </summary>
        public decimal GetScore(decimal score, string answer, string realanswer)
        {
            if (string.Compare(answer.Replace(" ", "").ToLower(), realanswer.Replace(" ", "").ToLower()) == 0)
                return score;
            else
                return 0;
        }
        /// <summary>
        /// 主观题评分
        /// </summary>
        /// <param name="lst"></param>
        /// <param name="answer">回答的文本</param>
        /// <returns></returns>
        private decimal GetScoreBysubjective(string[] lst, string answer)
        {
            // Sends the recognized text and the reference answers to a Gearman worker as a
            // "translate" job, and returns the highest value in its reply, which is the best match
            // among the references.
            var client = new Twingly.Gearman.GearmanClient();
            // Host and port come from the GearmanHost and GearmanPort app settings. int.Parse
            // throws if the port is missing or not a number, which SpeakAnswerScore catches and
            // turns into a score of 0.
            client.AddServer(System.Configuration.ConfigurationManager.AppSettings["GearmanHost"], int.Parse(System.Configuration.ConfigurationManager.AppSettings["GearmanPort"]));
            Ask ask = new Ask();
            // The punctuation marks . , ? and ! become spaces in both texts; only the references
            // are upper-cased.
            ask.translate = answer.Replace('.', ' ').Replace(',', ' ').Replace('?', ' ').Replace('!', ' ');
            List<string> strs = new List<string>();
            for (int i = 0; i < lst.Length; i++)
            {
                strs.Add(lst[i].ToUpper().Replace('.', ' ').Replace(',', ' ').Replace('?', ' ').Replace('!', ' '));
            }
            ask.english = strs;
            ask.detail = true;
            string restr = JsonConvert.SerializeObject(ask);
            // SubmitJob returns the worker's reply, so this call waits until the job completes.
            var result = client.SubmitJob<string, string>("translate", restr, Twingly.Gearman.Serializers.UTF8StringSerialize, Twingly.Gearman.Serializers.UTF8StringDeserialize);
            // The reply is parsed as a map from integer keys to decimals, so {"0":0.4,"1":0.9}
            // returns 0.9; an empty map makes Max throw.
            return JsonConvert.DeserializeObject<Dictionary<int, decimal>>(result).Values.Max();
        }

        /// <summary>
        /// Lets the user submit early. SubmitAnswer runs without touching the timer, so the timed
        /// submission at the end of answer time still happens.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SubmitAnswer();
        }
    }
}
