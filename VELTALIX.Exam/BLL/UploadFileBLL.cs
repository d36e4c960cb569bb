/*
 * Keeps one answer per sub-question in a static list, keyed by the numeric question Id. Upload
 * sends the whole list as JSON, then posts each spoken answer's WAV file from the voice folder.
 * The upload is reported as successful only if every post succeeds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using VELTALIX.Exam.Entity;

namespace VELTALIX.Exam.BLL
{
    /// <summary>
    /// 答案记录与上传
    /// </summary>
    public class UploadFileBLL
    {
        /// <summary>
        /// 每小题一条答案
        /// </summary>
        public static List<ScoreAnswer> AnswerList = new List<ScoreAnswer>();

        /// <summary>
        /// 开考时为小题添加空答案
        /// </summary>
        public static void AddAnswer(string id, int type)
        {
            AddAnswer(id, type, "");
        }

        /// <summary>
        /// 记录小题的答案
        /// </summary>
        public static void AddAnswer(string id, int type, string value)
        {
            // The Id must be numeric; int.Parse throws otherwise.
            int qid = int.Parse(id);
            // Upsert: a later call for the same question overwrites its type and value, e.g.
            // AddAnswer("12",1) at the start and AddAnswer("12",1,"B") after answering.
            ScoreAnswer answer = AnswerList.FirstOrDefault(o => o.QuestionId == qid);
            if (answer == null)
            {
                answer = new ScoreAnswer() { QuestionId = qid };
                AnswerList.Add(answer);
            }
            answer.AnswerType = type;
            answer.QuestionString = value;
        }

        /// <summary>
        /// 口语答案：录音 voice/用户Id_小题Id.wav
        /// </summary>
        public static void AddAnswerSpeak(string id, int type)
        {
            // The stored answer is the recording's file name, userId_questionId.wav, which Upload
            // looks for under the voice folder.
            AddAnswer(id, type, UserLoginBLL.userId + "_" + id + ".wav");
        }

        /// <summary>
        /// 上传答案和录音
        /// </summary>
        public static bool Upload()
        {
            // Both uploads need the logged-in user Id and Global.AnswerExamination to be set.
            string query = "?userId=" + UserLoginBLL.userId + "&paperId=" + Global.AnswerExamination.Id;
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(AnswerList));
            bool success = ExamServer.Post<ResponseData<object>>("api/answers" + query, body, "application/json").Success;
            // Only answers of type 3 whose file exists are sent; a missing recording is skipped
            // and does not affect the result.
            foreach (ScoreAnswer answer in AnswerList.Where(o => o.AnswerType == 3 && File.Exists("voice/" + o.QuestionString)))
            {
                body = File.ReadAllBytes("voice/" + answer.QuestionString);
                // A failed post makes the result false, but the remaining recordings are still
                // sent.
                success &= ExamServer.Post<ResponseData<object>>("api/voice" + query + "&name=" + answer.QuestionString, body, "audio/wav").Success;
            }
            return success;
        }
    }
}
