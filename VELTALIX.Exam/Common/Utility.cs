/*
 * Small helpers: a deep copy made by a JSON round trip, and string shortening that adds an
 * ellipsis.
 */
using Newtonsoft.Json;

namespace VELTALIX.Exam.Common
{
    public class Utility
    {
        /// <summary>
        /// 深拷贝
        /// </summary>
        public static T Clone<T>(T obj)
        {
            // Only what Json.NET serializes is copied, so members it skips come back with their
            // default values.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// 按长度截取字符串
        /// </summary>
        public static string SubStringByLength(string str, int length)
        {
            // For example, "abcdef" with length 3 gives "abc..."; null, empty or short strings are
            // returned unchanged.
            if (string.IsNullOrEmpty(str) || str.Length <= length) return str;
            return str.Substring(0, length) + "...";
        }
    }
}
