/*
 * Holds one sub-question of a paper: its text, image and audio references, '#'-separated options
 * and right answer, timing and score. At exam start MainWindow numbers it, copies the section's
 * ShowType into it, parses OptionalAnswer into selectquestion and rewrites its media to local
 * files. AnswerList then exposes only the option titles, or null when no options were parsed.
 */
using System.Collections.Generic;
using System.Linq;

namespace VELTALIX.Exam.Entity
{
    /// <summary>
    /// 小题
    /// </summary>
    public class SubQuestion
    {
        public int Id { get; set; }
        public string QuestionContent { get; set; }
        public string ContentDescription { get; set; }
        public string QuestionIamge { get; set; }
        public string QuestionAudio { get; set; }
        /// <summary>
        /// 选项，以#分隔，每项以其字母开头
        /// </summary>
        public string OptionalAnswer { get; set; }
        public string RightAnswer { get; set; }
        public int PrepareTime { get; set; }
        public int RecordTime { get; set; }
        public decimal Score { get; set; }
        public string SerialNumber { get; set; }
        public int ShowType { get; set; }
        public List<AnswerModel> selectquestion { get; set; }
        public ScoreAnswer scoreAnswer { get; set; }

        /// <summary>
        /// 选项文字
        /// </summary>
        public List<string> AnswerList
        {
            get { return selectquestion == null ? null : selectquestion.Select(o => o.Title).ToList(); }
        }
    }
}
