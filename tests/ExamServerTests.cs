/*
 * Drives the exam client's BLL classes against a running exam server and checks both their results
 * and the static state they leave behind: UserLoginBLL.userId, Global.LoginUser,
 * Global.Examinations, EaminationQuestionsBLL.LoadPercent_New and UploadFileBLL.AnswerList. These
 * statics persist between tests, so a test that needs a known starting value sets it itself. The
 * assembly-level CollectionBehavior attribute in UpdateServiceTests.cs turns off parallel runs, so
 * no two tests touch this state at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using VELTALIX.Exam.BLL;
using VELTALIX.Exam.Entity;
using Xunit;

namespace VELTALIX.Exam.Tests
{
    /// <summary>
    /// 通过 BLL 与考试服务器替身（stubs/exam_server.py）交互
    /// </summary>
    public class ExamServerTests
    {
        /// <summary>
        /// Folder, four levels above the test output directory, where the server keeps what it
        /// receives; the upload test reads the stored answers and the recording back from it.
        /// </summary>
        private static readonly string Uploads = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/exam/uploads"));

        [Fact]
        public void SignInSetsTheStudentAndThePapers()
        {
            var response = UserLoginBLL.Login("20230102", "123456");

            Assert.True(response.Success);
            Assert.Equal("李四", response.Data.Name);
            Assert.Equal(2, UserLoginBLL.userId);
            Assert.Same(response.Data, Global.LoginUser);
            Assert.Contains(Global.Examinations, o => o.IsEnable == 0 && o.IsFree == 0);
        }

        [Fact]
        public void WrongPasswordIsRefusedAndSetsNothing()
        {
            // Cleared first so that values left by an earlier successful login cannot make the
            // assertions below pass.
            UserLoginBLL.userId = 0;
            Global.LoginUser = null;
            Global.Examinations = null;

            var response = UserLoginBLL.Login("20230101", "wrong");

            Assert.False(response.Success);
            Assert.Equal(0, UserLoginBLL.userId);
            Assert.Null(Global.LoginUser);
            Assert.Null(Global.Examinations);
        }

        [Fact]
        public void AssignedPaperAndAllItsMediaDownload()
        {
            var sheet = EaminationQuestionsBLL.GetExamination(new ClientUserInfo() { Id = 1 }).Data;
            // Removing the download folder first means every file found afterwards was fetched by
            // this call.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OnlineResource", sheet.Id.ToString());
            if (Directory.Exists(folder)) Directory.Delete(folder, true);

            EaminationQuestionsBLL.LoadAllOnlineResource(sheet);

            Assert.Equal(new[] { 1, 2, 3, 4, 3 }, sheet.BigQuestionlist.Select(o => o.ShowType));
            // Gathers every media path the big and sub questions reference, skips empty ones and
            // keeps only file names; Distinct is needed because one file can be referenced more
            // than once, and the folder must hold exactly this set.
            var names = sheet.BigQuestionlist.SelectMany(o => new[] { o.DirectionAudio, o.DirectionImage, o.SubQuestionAudio }
                .Concat(o.SubQuestionList.SelectMany(p => new[] { p.QuestionIamge, p.QuestionAudio })))
                .Where(o => !string.IsNullOrEmpty(o)).Select(Path.GetFileName).Distinct().OrderBy(o => o);
            Assert.Equal(names, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(o => o));
            Assert.Equal(100, EaminationQuestionsBLL.LoadPercent_New);
        }

        [Fact]
        public void MissingMediaFailsBeforeTheDownloadCompletes()
        {
            var sheet = EaminationQuestionsBLL.GetExamination(new ClientUserInfo() { Id = 1 }).Data;
            // Points the second big question at a file the server does not have, so the download
            // throws partway and the percentage stays below 100.
            sheet.BigQuestionlist[1].DirectionAudio = "media/missing.wav";

            Assert.Throws<WebException>(() => EaminationQuestionsBLL.LoadAllOnlineResource(sheet));
            Assert.InRange(EaminationQuestionsBLL.LoadPercent_New, 0, 99);
        }

        [Fact]
        public void UploadDeliversAnswersAndRecordings()
        {
            UserLoginBLL.Login("20230102", "123456");
            Global.AnswerExamination = EaminationQuestionsBLL.GetExamination((ClientUserInfo)Global.LoginUser).Data;
            UploadFileBLL.AnswerList.Clear();
            // Registers an empty answer for every sub question first; the count assertion after
            // the upload requires the later AddAnswer calls for 101 and 201 to replace these
            // entries rather than add new ones.
            Global.AnswerExamination.BigQuestionlist.ForEach(o => o.SubQuestionList.ForEach(p => UploadFileBLL.AddAnswer(p.Id.ToString(), o.ShowType)));
            UploadFileBLL.AddAnswer("101", 1, "A");
            UploadFileBLL.AddAnswer("201", 2, "football");
            Directory.CreateDirectory("voice");
            // The recording is named from student id 2 and question 301, and the stored answer for
            // 301 is expected to be that file name, 2_301.wav.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "speech.wav"), "voice/2_301.wav", true);
            UploadFileBLL.AddAnswerSpeak("301", 3);

            Assert.True(UploadFileBLL.Upload());

            var stored = JsonConvert.DeserializeObject<List<ScoreAnswer>>(File.ReadAllText(Path.Combine(Uploads, "2_1_answers.json")));
            Assert.Equal(Global.AnswerExamination.BigQuestionlist.Sum(o => o.SubQuestionList.Count), stored.Count);
            Assert.Equal("A", stored.Single(o => o.QuestionId == 101).QuestionString);
            Assert.Equal("football", stored.Single(o => o.QuestionId == 201).QuestionString);
            Assert.Equal("2_301.wav", stored.Single(o => o.QuestionId == 301).QuestionString);
            Assert.Equal(File.ReadAllBytes("voice/2_301.wav"), File.ReadAllBytes(Path.Combine(Uploads, "2_301.wav")));
        }
    }
}
