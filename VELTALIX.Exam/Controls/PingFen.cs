/*
 * Scores a recognized sentence against its reference sentence as a percentage of matching words.
 * GetScoreBySpeech loads a shared word dictionary from dict.properties on first use and splits
 * both texts into words. It keeps only words that are dictionary keys, replaces each with its
 * value, and passes the two rebuilt strings to LongWords. LongWords finds the longest common
 * subsequence of words through a table filled with the help of ArrMax, and ArrMaxOut reads the
 * table's largest cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace VELTALIX.Exam.Controls
{
    public class PingFen
    {
        public static Dictionary<string, string> dic { get; set; }
        public static decimal GetScoreBySpeech(string disStr, string orgStr)
        {
            // The dictionary is static and is built once per process; later calls reuse it.
            if (dic == null)
            {
                dic = new Dictionary<string, string>();
                Init_dict();
            }
            var sb = new StringBuilder();
            var sb2 = new StringBuilder();
            // Words are split only on spaces and . ? ! , and lookups are case-sensitive, so a word
            // that is not in the dictionary in exactly that form is dropped from scoring.
            var arrDis = disStr.Split(new char[] { ' ', '.', '?', '!', ',' }, StringSplitOptions.RemoveEmptyEntries);    //识别的文字
            var arrOrg = orgStr.Split(new char[] { ' ', '.', '?', '!', ',' }, StringSplitOptions.RemoveEmptyEntries);    //原文字
            for (var i = 0; i < arrDis.Count(); i++)
            {
                if (dic.ContainsKey(arrDis[i]))
                {
                    sb.Append(" ");
                    arrDis[i] = dic[arrDis[i]];
                    sb.Append(arrDis[i]);
                }
            }
            for (var i = 0; i < arrOrg.Count(); i++)
            {
                if (dic.ContainsKey(arrOrg[i]))
                {
                    sb2.Append(" ");
                    arrOrg[i] = dic[arrOrg[i]];
                    sb2.Append(arrOrg[i]);
                }
            }
            return LongWords(sb.ToString(), sb2.ToString());
        }
        /// <summary>
        /// 计算单词匹配的百分比分数
        /// </summary>
        /// <param name="destinateion"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static decimal LongWords(string destinateion, string target)
        {
            // If either text is empty, which includes the case where none of its words were found
            // in the dictionary, the score is 0.
            if (String.IsNullOrEmpty(destinateion))
                return (decimal.Zero);
            if (String.IsNullOrEmpty(target))
                return (decimal.Zero);
            //get string to upper
            destinateion = destinateion.ToUpper();
            target = target.ToUpper();
            //if quals, return
            if (destinateion.Trim() == target.Trim())
                return (new decimal(100));
            //if not，split
            string[] strsour = destinateion.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] strTag = target.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int LenSour = strsour.Count();
            int lenTag = strTag.Count();
            int[,] arr = new int[lenTag, LenSour];
            //get max words rate
            for (int xlen = 0; xlen < lenTag; xlen++)
            {
                for (int ylen = 0; ylen < LenSour; ylen++)
                {
                    if (strTag[xlen] == strsour[ylen])
                    {
                        // A match stores 1 plus the largest value in the cells strictly above and
                        // to the left of it, so the table's maximum is the length of the longest
                        // common subsequence of words.
                        arr[xlen, ylen] = (1 + ArrMax(arr, xlen, ylen));
                    }
                }
            }
            int max = 0;
            ArrMaxOut(arr, lenTag, LenSour, out max);
            // The denominator is the recognized word count. If each word maps to itself, "I LIKE
            // RED CARS" recognized against "I LIKE APPLES" has 2 common words out of 4, giving
            // 0.5000 and a score of 50.
            decimal rate = Math.Round(max / (decimal)LenSour, 4);
            return rate * new decimal(100);
        }

        public static int ArrMax(int[,] arr, int r, int c)
        {
            // Scans rows 0 to r-1 and columns 0 to c-1, leaving out row r and column c, and
            // returns 0 when r or c is 0.
            int max = 0;
            for (int x = 0; x < r; x++)
            {
                for (int y = 0; y < c; y++)
                {
                    if (arr[x, y] > max)
                    {
                        max = arr[x, y];
                    }
                }
            }
            return max;
        }

        public static List<int> ArrMaxOut(int[,] arr, int r, int c, out int max)
        {
            // max ends as the largest cell, and the list collects the column of each cell that
            // raised the running maximum in row-major order.
            List<int> zeroSort = new List<int>();
            max = 0;
            for (int x = 0; x < r; x++)
            {
                for (int y = 0; y < c; y++)
                {
                    if (arr[x, y] > max)
                    {
                        max = arr[x, y];
                        zeroSort.Add(y);
                    }

                }
            }
            return zeroSort;
        }
        /// <summary>
        /// 初始化字典
        /// </summary>
        public static void Init_dict()
        {
            StreamReader r = new StreamReader(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "dict.properties", Encoding.Default);
            string line;
            string[] arr = null;
            // Loading only runs while the dictionary holds fewer entries than this count.
            if (dic.Count < 129433)
            {
                while ((line = r.ReadLine()) != null)
                {
                    try
                    {
                        // Each line has the form key=value, and the first entry for a key wins. A
                        // line with nothing after '=' throws on arr[1], and that error is logged
                        // and the line skipped.
                        arr = line.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                        if (!dic.ContainsKey(arr[0]))
                        {
                            dic.Add(arr[0], arr[1]);
                        }
                    }
                    catch (Exception ex)
                    {
                        VELTALIX.Exam.Common.Loger.LogErr(ex);
                    }
                }
            }
            r.Close();
        }
    }
}
