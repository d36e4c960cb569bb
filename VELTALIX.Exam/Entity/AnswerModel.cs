/*
 * Holds one choice option or one fill-in gap: its text, expected answer, words around the blank
 * and gap number.
 */
namespace VELTALIX.Exam.Entity
{
    /// <summary>
    /// 选项或填空
    /// </summary>
    public class AnswerModel
    {
        public string Title { get; set; }
        public string RightAnswer { get; set; }
        public string Front { get; set; }
        public string After { get; set; }
        public int Index { get; set; }
    }
}
