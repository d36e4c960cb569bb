/*
 * Maps the detailed speech recognition reply: a status string and a list of candidates, each
 * carrying its lexical text.
 */
using System.Collections.Generic;

namespace VELTALIX.Exam.Entity
{
    /// <summary>
    /// 必应语音识别结果（detailed）
    /// </summary>
    public class BingResult
    {
        public string RecognitionStatus { get; set; }
        public List<NBest> NBest { get; set; }
    }

    public class NBest
    {
        public string Lexical { get; set; }
    }
}
