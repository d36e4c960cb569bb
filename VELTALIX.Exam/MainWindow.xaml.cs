/*
 * Runs the exam session after login: it shows the student, loads the paper on a separate thread
 * while the student passes device and microphone checks, and reveals the start control only when
 * both are done. A 300 ms timer drives the progress ring, retries the load and finally reports
 * failure. Starting rewrites media references to local files, registers each answer with
 * UploadFileBLL and stores a copy in Global.AnswerExamination. Two content controls then take
 * turns, one per section or per sub-question, with the position saved to disk after each so a
 * restart resumes. After the last one the upload control runs and then returns to login.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using System.Windows.Threading;
using VELTALIX.Exam.Common;
using VELTALIX.Exam.Entity;
using VELTALIX.Exam.UserContrals;
using PixelLab.Wpf.Transitions;
using ListBox = System.Windows.Controls.ListBox;
using VELTALIX.Exam.BLL;

namespace VELTALIX.Exam
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        public MainWindow()
        {
            InitializeComponent();
            // Global.LoginUser must already hold a ClientUserInfo; each cast here throws
            // otherwise.
            tb_Grade.Text = ((ClientUserInfo)Global.LoginUser).GradeInfoName + "(" + ((ClientUserInfo)Global.LoginUser).ClassNo + ")";
            tb_Number.Text = ((ClientUserInfo)Global.LoginUser).StudentNo;
            tb_UserName.Text = ((ClientUserInfo)Global.LoginUser).Name;
            transitionName = TransitionName.FadeAndGrow;

            ResourceDictionary res = new ResourceDictionary();
            res.Source = new Uri("../Themes/Generic.xaml", UriKind.Relative);
            // Must run before NavigationToUserPage at the end of this constructor, which loops
            // over this array to pick the transition by name.
            transitions = (Transition[])res["Transitions"];    //加载全部特效
            sd_Microphone.Value = 80;
            // VolumeValue is already 80, so if this raises sd_Voice_ValueChanged neither stepping
            // loop there runs; slider and tracked level start in step.
            sd_Voice.Value = VolumeValue;
            Thread thread = new Thread(VolumeHelper.VolumeDownForValue);
            // Started on its own thread with the same 80 that VolumeValue tracks.
            thread.Start(VolumeValue);
            // At 300 ms per tick, the retry thresholds in LoadTimer_Elapsed fall at 60, 120 and
            // 180 seconds.
            loadTimer.Interval = 300;   //设置计时器为300ms
            loadTimer.Elapsed += LoadTimer_Elapsed;
            Thread th = new Thread(LoadResource);
            // Passing the user rather than a paper makes LoadResource fetch the paper from the
            // server first.
            th.Start(Global.LoginUser);
            loadTimer.Start();
            CheckDeviceUserControl checkdevice = new CheckDeviceUserControl();
            checkdevice.OnFinishCheck += Checkdevice_OnFinishCheck;
            // The device check runs while loading continues; Checkdevice_OnFinishCheck then moves
            // on to the microphone check.
            NavigationToUserPage(gd_Content, checkdevice);
            bd_LoadExam.Visibility = Visibility.Visible;
            // One upload control serves the whole window; when its upload finishes the student is
            // sent back to the login window.
            ExamFinsh.OnFinishUpload += new ExamUploadUserControl.FinishUpload(ExamFinsh_OnFinishUpload);
        }

        /// <summary>
        /// 考试上传完成
        /// </summary>
        void ExamFinsh_OnFinishUpload()
        {
            // Shows the login window before closing this one; under WPF's default shutdown mode,
            // closing the last open window first would end the application.
            LoginWindow login = new LoginWindow();
            login.Show();
            this.Close();
        }

        /// <summary>
        /// Ticks counted since loading began; btn_return_Click sets it back to 0 for the next
        /// paper.
        /// </summary>
        private int downCount = 0;

        /// <summary>
        /// Copy of the progress ring's value taken on the UI thread at the start of each tick.
        /// </summary>
        private double value = 0;

        /// <summary>
        /// 响应计时器
        /// </summary>
        void LoadTimer_Elapsed(object sender, EventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the ring is read
            // synchronously through the dispatcher before any decision below.
            this.Dispatcher.Invoke(new Action(() => { value = uc_Redial.Value; }));

            // The ring reaches 100 only through the updates below, so loading counts as finished
            // on the first tick that reads 100.
            if (value == 100)
            {
                isFinishDown = true;
            }
            downCount++;
            // At 200 ticks (60 s) and again at 400 (120 s) an unfinished load is retried on a new
            // thread, with the chosen paper if it has a nonzero Id, otherwise with the login user
            // so the paper is fetched again.
            if (downCount == 200 && !isFinishDown)
            {
                Thread th = new Thread(LoadResource);
                th.Start(SelectedExt.Id != 0 ? SelectedExt : Global.LoginUser);
            }
            if (downCount == 400 && !isFinishDown)
            {
                Thread th = new Thread(LoadResource);
                th.Start(SelectedExt.Id != 0 ? SelectedExt : Global.LoginUser);
            }
            if (downCount == 600 && !isFinishDown)
            {
                // At 600 ticks (180 s) the failure dialog opens; loadTimer.Stop runs once it is
                // dismissed.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MessageWindow message = new MessageWindow(MessageBoxButton.OK);
                    message.Content = "下载试卷失败，请检查网络后再试！";
                    message.ShowDialog();
                    loadTimer.Stop();
                }));
            }

            // When the real percentage is ahead of the ring, the ring jumps straight to it.
            if (value < EaminationQuestionsBLL.LoadPercent_New)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    uc_Redial.Value = EaminationQuestionsBLL.LoadPercent_New;
                    tb_rat.Text = EaminationQuestionsBLL.LoadPercent_New + "%";
                }));
            }
            else
            {
                // Otherwise the ring creeps 2 points past LoadPercent_New per tick: freely below
                // 30, then only once the real value passes 30, and from 85 on it just mirrors the
                // real value. With the ring at 40 and LoadPercent_New at 35 it is set to 35, then
                // 37; with LoadPercent_New at 30 or less and the ring at 30 or more, nothing
                // changes.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (value < 30)
                    {
                        uc_Redial.Value = uc_Redial.Value + 2;
                    }
                    else if (EaminationQuestionsBLL.LoadPercent_New > 30)
                    {
                        uc_Redial.Value = EaminationQuestionsBLL.LoadPercent_New;
                        if (value < 50)
                        {
                            uc_Redial.Value = uc_Redial.Value + 2;
                        }
                        else
                        {
                            uc_Redial.Value = EaminationQuestionsBLL.LoadPercent_New;
                            if (value < 85)
                            {
                                uc_Redial.Value = uc_Redial.Value + 2;
                            }
                            else
                            {
                                uc_Redial.Value = EaminationQuestionsBLL.LoadPercent_New;
                            }
                        }
                    }
                    tb_rat.Text = uc_Redial.Value.ToString() + "%";
                    // Same reveal as in Cu_OnFinishCheck: whichever of loading and the microphone
                    // check finishes last stops the timer and shows gd_In.
                    if (isFinishDown && isFinishChecked)
                    {
                        loadTimer.Stop();
                        gd_In.Visibility = Visibility.Visible;
                    }
                }));
            }
        }
        /// <summary>
        /// Working copy of the paper being taken. It starts empty with Id 0, which makes timer
        /// retries fetch by user; LoadResource and paper selection replace it and Button_Click
        /// rewrites it.
        /// </summary>
        ExaminationSheet SelectedExt = new ExaminationSheet();
        /// <summary>
        /// Thread-pool timer behind the progress ring; see LoadTimer_Elapsed.
        /// </summary>
        System.Timers.Timer loadTimer = new System.Timers.Timer();
        ExamUploadUserControl ExamFinsh = new ExamUploadUserControl();

        /// <summary>
        /// 初始化做题顺序和格式
        /// </summary>
        void InitSubjectIndex()
        {
            // Resume state lives in two text files in the application folder, named by user id and
            // paper id, the same ones WriteSubjectIndex writes. A missing file leaves the current
            // index as it is.
            if (File.Exists(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + UserLoginBLL.userId + "_" + SelectedExt.Id + "_CurrentQuestion.txt"))
            {
                int index = 0;
                string val = File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + UserLoginBLL.userId + "_" + SelectedExt.Id + "_CurrentQuestion.txt");
                // Unparsable text yields 0; a section index is accepted only below the section
                // count.
                int.TryParse(val, out index);
                if (index < SelectedExt.BigQuestionlist.Count)
                {
                    IndexBigQus = index;
                }
            }
            if (File.Exists(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + UserLoginBLL.userId + "_" + SelectedExt.Id + "_CurrentSubQuestion.txt"))
            {
                int index = 0;
                string val = File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + UserLoginBLL.userId + "_" + SelectedExt.Id + "_CurrentSubQuestion.txt");
                int.TryParse(val, out index);
                // The stored sub-question index is written after it has been advanced past the
                // sub-question just started, so one is subtracted: a stored 3 resumes at index 2,
                // while 0 or unparsable text leaves the index unchanged.
                if (index > 0)
                    IndexSmallQus = index - 1;
            }
        }
        /// <summary>
        /// Last system volume level this window stepped to, moved in 2-point steps by
        /// sd_Voice_ValueChanged; 80 matches the slider's starting value.
        /// </summary>
        private int VolumeValue = 80;
        /// <summary>
        /// Current section and sub-question. In per-sub-question sections IndexSmallQus names the
        /// next sub-question to show, not the one on screen.
        /// </summary>
        private int IndexBigQus = 0;
        private int IndexSmallQus = 0;
        /// <summary>
        /// Set by Cu_OnFinishCheck and LoadTimer_Elapsed; the start control appears only when both
        /// are true.
        /// </summary>
        private bool isFinishChecked = false;
        private bool isFinishDown = false;

        /// <summary>
        /// 选中试卷完成
        /// </summary>
        /// <param name="ext"></param>
        void Selectpaper_OnSelectedPaper(ExaminationSheet ext)
        {
            // A paper object skips the server fetch in LoadResource; both that method and the line
            // below assign a clone of the paper to SelectedExt.
            Thread th = new Thread(LoadResource);
            th.Start(ext);
            // btn_return_Click has already reset the counter and flags, so the timer restarts the
            // 180 s window from zero.
            loadTimer.Start();
            SelectedExt = Utility.Clone(ext);
            // The device and microphone checks are repeated for each chosen paper.
            CheckDeviceUserControl checkdevice = new CheckDeviceUserControl();
            checkdevice.OnFinishCheck += Checkdevice_OnFinishCheck;
            NavigationToUserPage(gd_Content, checkdevice);
            bd_LoadExam.Visibility = Visibility.Visible;
        }
        public void LoadResource(object ext)
        {
            try
            {
                // A ClientUserInfo argument fetches the user's paper through
                // EaminationQuestionsBLL.GetExamination, and an ExaminationSheet is used as it is;
                // any other type fails the cast and ends in the catch.
                ResponseData<ExaminationSheet> response = ext is ExaminationSheet ? new ResponseData<ExaminationSheet>() { Data = (ExaminationSheet)ext } : EaminationQuestionsBLL.GetExamination((ClientUserInfo)ext);
                // SelectedExt must be set before InitSubjectIndex, which reads its Id and section
                // count.
                SelectedExt = Utility.Clone(response.Data);
                // Receives the uncloned data; meanwhile the timer watches
                // EaminationQuestionsBLL.LoadPercent_New.
                EaminationQuestionsBLL.LoadAllOnlineResource(response.Data);
                InitSubjectIndex();
            }
            catch (Exception e)
            {
                // Errors are only logged; what the user sees is the timer's retries at 60 and 120
                // s and its 180 s message.
                Loger.LogErr(e);
            }
        }

        /// <summary>
        /// 选项状态转换
        /// </summary>
        /// <param name="type">题型 判断</param>
        /// <param name="content">试题选项</param>
        /// <param name="right">试题正确答案</param>
        private List<AnswerModel> ContentConvert(int type, string content, string right)
        {
            if (string.IsNullOrEmpty(content)) return null;
            content = content.TrimStart(' ').TrimEnd(' ');
            List<AnswerModel> list = new List<AnswerModel>();
            // Null, empty or all-space options give null, which SubQuestion.AnswerList passes on
            // as null.
            if (string.IsNullOrEmpty(content)) return null;
            // Show types 1 and 4: each '#'-separated piece becomes one option carrying the whole
            // right answer, so "A cat#B dog" with right "A" gives two options, both with
            // RightAnswer "A".
            if (type == 1 || type == 4) //判断题和选择题
            {
                var selectlist = content.Split('#');
                for (int i = 0; i < selectlist.Length; i++)
                {
                    AnswerModel model = new AnswerModel();
                    model.RightAnswer = right;
                    model.Title = selectlist[i];
                    list.Add(model);
                }
                return list;
            }
            else if (type == 2)//填空题
            {
                // Show type 2: each '#' piece is one gap written as title|text, and the right
                // answers are split the same way and matched by position; a gap with no matching
                // answer gets an empty string.
                var fillgaplist = content.Split('#');
                var fillgaprightlist = right.Split('#');
                int index = 1;
                for (int i = 0; i < fillgaplist.Length; i++)
                {
                    AnswerModel model = new AnswerModel();
                    if (fillgaprightlist.Length > i)
                        model.RightAnswer = fillgaprightlist[i];
                    else
                        model.RightAnswer = "";
                    // Every gap must contain '|', since element 1 is read unconditionally.
                    var titleAndText = fillgaplist[i].Split('|');                    //获取问题的标题
                    model.Title = titleAndText[0];
                    // Collapses runs of underscores: "____" becomes "__" after the first Replace
                    // and "_" after the second.
                    titleAndText[1] = titleAndText[1].Replace("___", "_").Replace("__", "_");    //合并文字中连续的下划线
                    var frontAndAfter = titleAndText[1].Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);   //获取标题的前后内容
                    if (frontAndAfter.Length >= 2)
                    {
                        model.Front = frontAndAfter[0];
                        model.After = frontAndAfter[1];
                    }
                    else if (frontAndAfter.Length == 1)
                    {
                        model.Front = frontAndAfter[0];
                    }
                    // Gap numbers start at 1.
                    model.Index = index;
                    list.Add(model);
                    index++;
                }
                return list;
            }
            else
            {
                // Other show types, including 3, get no option list.
                return null;
            }

        }

        /// <summary>
        /// 试题的内容转化成字符串 用于给听力题用
        /// </summary>
        /// <param name="type"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        private string ContentToStr(int type, string content)
        {
            // For show types 1 and 4 only the text before the first '#', the first option, is
            // returned, so the content must contain a '#'; other types return the content
            // unchanged.
            if (type == 1 || type == 4) //判断题和选择题
            {
                content = content.Substring(0, content.IndexOf("#"));
                return content;
            }
            else
            {
                return content;
            }
        }


        /// <summary>
        /// 完成设备检查
        /// </summary>
        void Checkdevice_OnFinishCheck()
        {
            // The device check leads straight into the microphone check; only the microphone
            // check's finish sets isFinishChecked.
            CheckMicrophoneUserControl cu = new CheckMicrophoneUserControl();
            cu.OnFinishCheck += Cu_OnFinishCheck;
            NavigationToUserPage(gd_Content, cu);
        }

        /// <summary>
        /// 完成麦克风检查
        /// </summary>
        void Cu_OnFinishCheck()
        {
            // Covers the case where loading finished first; otherwise the timer tick performs the
            // same reveal.
            isFinishChecked = true;
            if (isFinishDown && isFinishChecked)
            {
                loadTimer.Stop();
                gd_In.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 开始考试
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hides the load, settings and quit bars for the rest of the exam.
                bd_LoadExam.Visibility = Visibility.Hidden;
                bd_Setting.Visibility = Visibility.Hidden;
                bd_Quit.Visibility = Visibility.Hidden;
                int index = 1;
                // Answers left from an earlier run are cleared before AddAnswer below registers
                // one per sub-question.
                if (UploadFileBLL.AnswerList != null)
                    UploadFileBLL.AnswerList.Clear();
                // Rewrites every media reference to its downloaded copy: the part after the last
                // '/' goes under OnlineResource\<paper id>\ in the application folder, so
                // "media/a1.mp3" for paper 12 becomes ...\OnlineResource\12\a1.mp3. A value
                // without '/' keeps its whole text as the file name.
                SelectedExt.BigQuestionlist.ForEach(o =>
                {
                    if (!string.IsNullOrEmpty(o.DirectionImage))
                    {
                        string lastname = o.DirectionImage.Substring(o.DirectionImage.LastIndexOf("/") + 1, o.DirectionImage.Length - o.DirectionImage.LastIndexOf("/") - 1);
                        o.DirectionImage = AppDomain.CurrentDomain.BaseDirectory + "OnlineResource\\" + SelectedExt.Id + "\\" + lastname;
                    }
                    if (!string.IsNullOrEmpty(o.DirectionAudio))
                    {
                        string lastname = o.DirectionAudio.Substring(o.DirectionAudio.LastIndexOf("/") + 1, o.DirectionAudio.Length - o.DirectionAudio.LastIndexOf("/") - 1);
                        o.DirectionAudio = AppDomain.CurrentDomain.BaseDirectory + "OnlineResource\\" + SelectedExt.Id + "\\" + lastname;
                    }
                    if (!string.IsNullOrEmpty(o.SubQuestionAudio))
                    {
                        string lastname = o.SubQuestionAudio.Substring(o.SubQuestionAudio.LastIndexOf("/") + 1, o.SubQuestionAudio.Length - o.SubQuestionAudio.LastIndexOf("/") - 1);
                        o.SubQuestionAudio = AppDomain.CurrentDomain.BaseDirectory + "OnlineResource\\" + SelectedExt.Id + "\\" + lastname;
                    }
                    o.SubQuestionList.ForEach(p =>
                    {
                        // For QuestionType 3 sections, each sub-question image is collected into
                        // ImageSub before the rewrite further down, so ImageSub keeps the values
                        // as they came with the paper.
                        if (!string.IsNullOrEmpty(p.QuestionIamge) && o.QuestionType == 3)
                        {
                            if (o.ImageSub == null)
                            {
                                o.ImageSub = new List<string>();
                                o.ImageSub.Add(p.QuestionIamge);
                            }
                            else
                                o.ImageSub.Add(p.QuestionIamge);
                        }
                        // The counter runs across the whole paper, so numbering continues from one
                        // section into the next: two sections of 3 give 第1题 to 第6题.
                        p.SerialNumber = "第" + index + "题";
                        index++;
                        p.ShowType = o.ShowType;
                        // Options are parsed with the section's ShowType, not its QuestionType.
                        p.selectquestion = ContentConvert(o.ShowType, p.OptionalAnswer, p.RightAnswer);
                        if (!string.IsNullOrEmpty(p.QuestionIamge))
                        {
                            string lastname = p.QuestionIamge.Substring(p.QuestionIamge.LastIndexOf("/") + 1, p.QuestionIamge.Length - p.QuestionIamge.LastIndexOf("/") - 1);
                            p.QuestionIamge = AppDomain.CurrentDomain.BaseDirectory + "OnlineResource\\" + SelectedExt.Id + "\\" + lastname;
                        }
                        if (!string.IsNullOrEmpty(p.QuestionAudio))
                        {
                            string lastname = p.QuestionAudio.Substring(p.QuestionAudio.LastIndexOf("/") + 1, p.QuestionAudio.Length - p.QuestionAudio.LastIndexOf("/") - 1);
                            p.QuestionAudio = AppDomain.CurrentDomain.BaseDirectory + "OnlineResource\\" + SelectedExt.Id + "\\" + lastname;
                        }
                        // Answers are registered in paper order, section by section.
                        UploadFileBLL.AddAnswer(p.Id.ToString(), p.ShowType); //添加上传答案
                    });
                });
                // The shared copy is taken after the rewrite, so Global.AnswerExamination carries
                // local file paths and parsed options.
                Global.AnswerExamination = Utility.Clone(SelectedExt);

                bd_Exam.Visibility = Visibility.Visible;
                List<string> Titlelists = new List<string>();
                SelectedExt.BigQuestionlist.ForEach(o =>
                {
                    // Each entry is the section title plus its sub-question count, passed through
                    // SubStringByLength with 20.
                    Titlelists.Add(Utility.SubStringByLength(
                        string.Format("{0}<共 {1} 小题>", o.QuestionTitle, o.SubQuestionList.Count), 20));
                });
                lis_title.ItemsSource = Titlelists;
                // Highlights the section being resumed, or the first one.
                lis_title.SelectedIndex = IndexBigQus;
                // The control starts at the resumed section and sub-question; its finish goes to
                // Eu_OnFinishExam, which hands over to eu_1.
                eu = new ExamContentUserContral(IndexBigQus, IndexSmallQus);
                eu.OnFinishExam += Eu_OnFinishExam;
                eu.OnFinishScore += ExamFinsh.RefreshScore;
                // Show types 1 and 2 present a whole section at once; other types present one
                // sub-question per control, and IndexSmallQus is advanced after each start so that
                // it names the next one.
                if (SelectedExt.BigQuestionlist[IndexBigQus].ShowType == 1 || SelectedExt.BigQuestionlist[IndexBigQus].ShowType == 2)
                {
                    if (SelectedExt.BigQuestionlist.Count > IndexBigQus)
                    {
                        eu.CurrentQuestions = SelectedExt.BigQuestionlist[IndexBigQus];
                        NavigationToUserPage(gd_Content, eu);
                        eu.Start();
                    }
                    else
                    {
                        NavigationToUserPage(gd_Content, ExamFinsh);
                        ExamFinsh.UploadStart();
                    }
                }
                else
                {
                    // A resumed sub-question index past the end moves on to the next section, or
                    // straight to the upload when this was the last section.
                    if (SelectedExt.BigQuestionlist[IndexBigQus].SubQuestionList.Count > IndexSmallQus)
                    {
                        eu.CurrentQuestions = SelectedExt.BigQuestionlist[IndexBigQus];
                        NavigationToUserPage(gd_Content, eu);
                        eu.Start();
                        IndexSmallQus++;
                    }
                    else
                    {
                        if (SelectedExt.BigQuestionlist.Count - 1 > IndexBigQus)
                        {
                            IndexBigQus++;
                            IndexSmallQus = 0;
                            eu.CurrentQuestions = SelectedExt.BigQuestionlist[IndexBigQus];
                            NavigationToUserPage(gd_Content, eu);
                            eu.Start();
                        }
                        else
                        {
                            NavigationToUserPage(gd_Content, ExamFinsh);
                            ExamFinsh.UploadStart();
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors during start are only logged, and the window stays on its current page.
                Loger.LogErr(ex);
            }

        }
        /// <summary>
        /// eu and eu_1 hold the content control on screen. Each finish handler builds the next
        /// control in the other field and wires it to the other handler, so the two alternate.
        /// </summary>
        ExamContentUserContral eu = null;
        void Eu_OnFinishExam()
        {
            // Progress is saved before advancing: IndexSmallQus here is one past the sub-question
            // just finished, and InitSubjectIndex subtracts one when reading it back.
            WriteSubjectIndex();
            // The branch follows the show type of the section just finished. For types 1 and 2 the
            // whole section is done, so the next section starts at sub-question 0 and
            // IndexSmallQus is then set to 1, the same state a per-sub-question section has after
            // starting its first item.
            if (SelectedExt.BigQuestionlist[IndexBigQus].ShowType == 1 || SelectedExt.BigQuestionlist[IndexBigQus].ShowType == 2)
            {
                if (SelectedExt.BigQuestionlist.Count - 1 > IndexBigQus)
                {
                    IndexSmallQus = 0;
                    IndexBigQus++;
                    lis_title.SelectedIndex = IndexBigQus;
                    eu_1 = new ExamContentUserContral(IndexBigQus, IndexSmallQus);
                    eu_1.OnFinishExam += Eu_1_OnFinishExam;
                    eu_1.OnFinishScore += ExamFinsh.RefreshScore;
                    eu_1.CurrentQuestions = SelectedExt.BigQuestionlist[IndexBigQus];
                    NavigationToUserPage(gd_Content, eu_1);
                    eu_1.Start();
                    IndexSmallQus = 1;
                }
                else
                {
                    NavigationToUserPage(gd_Content, ExamFinsh);
                    ExamFinsh.UploadStart();
                }
            }
            else
            {
                // In a type 3 section of 3 sub-questions, starting sub 0 leaves 1, then each
                // finish starts sub 1 and sub 2, leaving 3; the next finish finds 3 not below 3
                // and moves on.
                if (SelectedExt.BigQuestionlist[IndexBigQus].SubQuestionList.Count > IndexSmallQus)
                {
                    lis_title.SelectedIndex = IndexBigQus;
                    eu_1 = new ExamContentUserContral(IndexBigQus, IndexSmallQus);
                    eu_1.OnFinishExam += Eu_1_OnFinishExam;
                    eu_1.OnFinishScore += ExamFinsh.RefreshScore;
                    eu_1.CurrentQuestions = SelectedExt.BigQuestionlist[IndexBigQus];
                    NavigationToUserPage(gd_Content, eu_1);
                    eu_1.Start();
                    IndexSmallQus++;
                }
                else
                {
                    // Count - 1 > IndexBigQus means another section follows; otherwise the exam is
                    // over and the upload control takes over.
                    if (SelectedExt.BigQuestionlist.Count - 1 > IndexBigQus)
                    {
                        IndexSmallQus = 0;
                        IndexBigQus++;
                        lis_title.SelectedIndex = IndexBigQus;
                        eu_1 = new ExamContentUserContral(IndexBigQus, IndexSmallQus);
                        eu_1.OnFinishExam += Eu_1_OnFinishExam;
                        eu_1.OnFinishScore += ExamFinsh.RefreshScore;
                        eu_1.CurrentQuestions = SelectedExt.BigQuestionlist[IndexBigQus];
                        NavigationToUserPage(gd_Content, eu_1);
                        eu_1.Start();
                        IndexSmallQus = 1;
                    }
                    else
                    {
                        NavigationToUserPage(gd_Content, ExamFinsh);
                        ExamFinsh.UploadStart();
                    }
                }
            }
        }
        ExamContentUserContral eu_1 = null;
        void Eu_1_OnFinishExam()
        {
            // Mirrors Eu_OnFinishExam with the two fields swapped: the next control goes into eu
            // and is wired back to Eu_OnFinishExam.
            WriteSubjectIndex();
            if (SelectedExt.BigQuestionlist[IndexBigQus].ShowType == 1 || SelectedExt.BigQuestionlist[IndexBigQus].ShowType == 2)
            {
                if (SelectedExt.BigQuestionlist.Count - 1 > IndexBigQus)
                {
                    IndexSmallQus = 0;
                    IndexBigQus++;
                    lis_title.SelectedIndex = IndexBigQus;
                    eu = new ExamContentUserContral(IndexBigQus, IndexSmallQus);
                    eu.OnFinishExam += Eu_OnFinishExam;
                    eu.OnFinishScore += ExamFinsh.RefreshScore;
                    eu.CurrentQuestions = SelectedExt.BigQuestionlist[IndexBigQus];
                    NavigationToUserPage(gd_Content, eu);
                    eu.Start();
                    IndexSmallQus = 1;
                }
                else
                {
                    NavigationToUserPage(gd_Content, ExamFinsh);
                    ExamFinsh.UploadStart();
                }
            }
            else
            {
                if (SelectedExt.BigQuestionlist[IndexBigQus].SubQuestionList.Count > IndexSmallQus)
                {
                    lis_title.SelectedIndex = IndexBigQus;
                    eu = new ExamContentUserContral(IndexBigQus, IndexSmallQus);
                    eu.OnFinishExam += Eu_OnFinishExam;
                    eu.OnFinishScore += ExamFinsh.RefreshScore;
                    eu.CurrentQuestions = SelectedExt.BigQuestionlist[IndexBigQus];
                    NavigationToUserPage(gd_Content, eu);
                    eu.Start();
                    IndexSmallQus++;
                }
                else
                {
                    if (SelectedExt.BigQuestionlist.Count - 1 > IndexBigQus)
                    {
                        IndexSmallQus = 0;
                        IndexBigQus++;
                        lis_title.SelectedIndex = IndexBigQus;
                        eu = new ExamContentUserContral(IndexBigQus, IndexSmallQus);
                        eu.OnFinishExam += Eu_OnFinishExam;
                        eu.OnFinishScore += ExamFinsh.RefreshScore;
                        eu.CurrentQuestions = SelectedExt.BigQuestionlist[IndexBigQus];
                        NavigationToUserPage(gd_Content, eu);
                        eu.Start();
                        IndexSmallQus = 1;
                    }
                    else
                    {
                        NavigationToUserPage(gd_Content, ExamFinsh);
                        ExamFinsh.UploadStart();
                    }
                }
            }
        }
        /// <summary>
        /// 记录做题下标
        /// </summary>
        void WriteSubjectIndex()
        {
            // Overwrites the two files InitSubjectIndex reads, keyed by UserLoginBLL.userId and
            // the paper Id, so resume state is kept per student and paper.
            File.WriteAllText(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + UserLoginBLL.userId + "_" + SelectedExt.Id + "_CurrentQuestion.txt", IndexBigQus.ToString());
            File.WriteAllText(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + UserLoginBLL.userId + "_" + SelectedExt.Id + "_CurrentSubQuestion.txt", IndexSmallQus.ToString());
        }
        private void sd_Voice_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Steps the system volume 2 points per VolumeHelper call until the tracked level meets
            // the slider. Odd targets overshoot: from 80 to 75 it steps down three times to 74,
            // then up once to 76.
            while (VolumeValue > sd_Voice.Value)
            {
                VolumeHelper.VolumeDown();
                VolumeValue -= 2;

            }
            while (VolumeValue < sd_Voice.Value)
            {
                VolumeHelper.VolumeUp();
                VolumeValue += 2;
                // Clamps the tracked level at 100.
                if (VolumeValue > 100)
                {
                    VolumeValue = 100;
                }
            }
        }

        private void sd_Microphone_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Applies the slider to the first active capture device as a 0 to 1 scalar, so 80
                // becomes 0.8. With no active microphone FirstOrDefault gives null, and the
                // resulting exception, like any other here, is ignored.
                var enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
                var devs = enumerator.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.DeviceState.Active).ToArray();
                var dev = devs.FirstOrDefault();
                dev.AudioEndpointVolume.MasterVolumeLevelScalar = (float)(sd_Microphone.Value * 0.01);
            }
            catch (Exception msg)
            {
            }
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }
        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            // Returns to paper selection and resets everything the load-and-check cycle depends
            // on, so a newly chosen paper starts with zero ticks, an empty ring, both flags false
            // and position 0,0.
            SelectPaperUserControl selectpaper = new SelectPaperUserControl();
            selectpaper.OnSelectedPaper += Selectpaper_OnSelectedPaper;
            NavigationToUserPage(gd_Content, selectpaper);
            bd_LoadExam.Visibility = Visibility.Hidden;
            bd_Setting.Visibility = Visibility.Visible;
            bd_Quit.Visibility = Visibility.Visible;
            bd_Exam.Visibility = Visibility.Hidden;
            isFinishChecked = false;
            isFinishDown = false;
            loadTimer.Stop();
            downCount = 0;
            uc_Redial.Value = 0;
            // LoadPercent_New is shared static state; without this reset the ring could jump to
            // the previous paper's percentage on the first tick.
            EaminationQuestionsBLL.LoadPercent_New = 0;
            gd_In.Visibility = Visibility.Hidden;
            IndexBigQus = 0;
            IndexSmallQus = 0;
        }

        private void btn_quit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // Threads made with new Thread are foreground by default, so Environment.Exit ends the
            // process even while a LoadResource thread is still running.
            Environment.Exit(0);
        }

        #region 加载的动画
        public TransitionName transitionName { get; set; }
        public UserControl CurrentUserControl { get; set; }
        private Panel parentVisualPanel { get; set; }
        private Transition[] transitions = null;
        private bool HaveTp_Content = false; //是否存在transition
        protected void NavigationToUserPage(Panel panel, UserControl usercontrol)
        {
            parentVisualPanel = panel;
            TransitionPresenter newtp = new TransitionPresenter();
            // Reuses the TransitionPresenter whose Uid is tp_Content if the panel already has one,
            // or else creates one sized to the panel and adds it. HaveTp_Content is never cleared,
            // and every call here passes gd_Content, so the presenter is added only once.
            foreach (var c in parentVisualPanel.Children)
            {
                if (((UIElement)c).Uid == "tp_Content")
                {
                    HaveTp_Content = true;
                    newtp = (TransitionPresenter)c;
                }
            }
            if (!HaveTp_Content)
            {
                newtp.Uid = "tp_Content";
                newtp.RenderSize = new System.Windows.Size(panel.ActualWidth, panel.ActualHeight);
                parentVisualPanel.Children.Add(newtp);
            }
            // Picks the transition whose TextSearch text equals transitionName, FadeAndGrow as set
            // by the constructor. With no match the presenter keeps its current transition; with
            // several, the last one wins.
            foreach (var trans in transitions)
            {
                if (TextSearch.GetText(trans) == this.transitionName.ToString())
                {
                    newtp.Transition = trans;
                }
            }
            CurrentUserControl = usercontrol;
            // Setting Content on the presenter is what swaps the page on screen.
            newtp.Content = usercontrol;
        }
        #endregion
    }
}
