/*
 * Describes one section of a paper: how it is shown, its title, instructions with optional audio
 * and image, timing and its sub-questions. ImageSub is filled at exam start from the sub-question
 * images of QuestionType 3 sections. BigQuestionSeet adds nothing and is the type a paper's
 * section list holds.
 */
using System.Collections.Generic;

namespace VELTALIX.Exam.Entity
{
    /// <summary>
    /// 大题
    /// </summary>
    public class BigQuestion
    {
        /// <summary>
        /// 展示方式 1听力选择 2填空 3口语 4单词图片选择
        /// </summary>
        public int ShowType { get; set; }
        public int QuestionType { get; set; }
        public string QuestionTitle { get; set; }
        public string Direction { get; set; }
        public string DirectionAudio { get; set; }
        public string DirectionImage { get; set; }
        public string SubQuestionAudio { get; set; }
        public int PrepareTime { get; set; }
        public List<string> ImageSub { get; set; }
        public List<SubQuestion> SubQuestionList { get; set; }
    }

    /// <summary>
    /// 试卷中的大题
    /// </summary>
    public class BigQuestionSeet : BigQuestion
    {
    }
}
