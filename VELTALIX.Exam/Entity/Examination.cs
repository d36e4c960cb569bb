using System.Collections.Generic;

namespace VELTALIX.Exam.Entity
{
    /// <summary>
    /// 试卷
    /// </summary>
    public class Examination
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 是否可用（0 需购买）
        /// </summary>
        public int IsEnable { get; set; }
        /// <summary>
        /// 是否免费
        /// </summary>
        public int IsFree { get; set; }
    }

    /// <summary>
    /// 试卷及其大题
    /// </summary>
    public class ExaminationSheet : Examination
    {
        public List<BigQuestionSeet> BigQuestionlist { get; set; }
    }
}
