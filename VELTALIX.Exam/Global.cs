using System.Collections.Generic;
using VELTALIX.Exam.Entity;

namespace VELTALIX.Exam
{
    /// <summary>
    /// 全局数据
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// 登录用户（ClientUserInfo）
        /// </summary>
        public static object LoginUser { get; set; }

        /// <summary>
        /// 正在作答并评分的试卷
        /// </summary>
        public static ExaminationSheet AnswerExamination { get; set; }

        /// <summary>
        /// 可选试卷
        /// </summary>
        public static List<ExaminationSheet> Examinations { get; set; }
    }
}
