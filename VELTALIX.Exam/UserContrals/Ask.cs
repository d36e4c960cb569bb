/*
 * Holds one translation string, its English variants and a detail flag.
 */
using System.Collections.Generic;

namespace VELTALIX.Exam.UserContrals
{
    public class Ask
    {
        public string translate { get; set; }
        public List<string> english { get; set; }

        public bool detail { get; set; }
    }
}
