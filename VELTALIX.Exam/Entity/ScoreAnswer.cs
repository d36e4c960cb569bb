/*
 * Records one answer and its score: question id, answer type, two question strings, score and
 * position, with a nested list of the same type.
 */
using System.Collections.Generic;

namespace VELTALIX.Exam.Entity
{
    /// <summary>
    /// 作答及得分
    /// </summary>
    public class ScoreAnswer
    {
        public int QuestionId { get; set; }
        public int AnswerType { get; set; }
        public string QuestionString { get; set; }
        public string RealQuestionString { get; set; }
        public decimal Score { get; set; }
        public int Index { get; set; }
        public List<ScoreAnswer> QuestionFillIn { get; set; }
    }
}
