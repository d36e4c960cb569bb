/*
 * Fetches the paper assigned to a student from the exam server, and downloads every audio and
 * image file the paper references into OnlineResource under the paper's Id. The download runs
 * synchronously and updates a static 0–100 percentage that other code can read while it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using VELTALIX.Exam.Entity;

namespace VELTALIX.Exam.BLL
{
    /// <summary>
    /// 试卷及其资源
    /// </summary>
    public class EaminationQuestionsBLL
    {
        /// <summary>
        /// 资源下载进度 0-100
        /// </summary>
        public static int LoadPercent_New;

        /// <summary>
        /// 获取分配给学生的试卷
        /// </summary>
        public static ResponseData<ExaminationSheet> GetExamination(ClientUserInfo user)
        {
            return ExamServer.Get<ResponseData<ExaminationSheet>>("api/paper?userId=" + user.Id);
        }

        /// <summary>
        /// 下载试卷的全部音频和图片到 OnlineResource\试卷Id\文件名
        /// </summary>
        public static void LoadAllOnlineResource(ExaminationSheet sheet)
        {
            LoadPercent_New = 0;
            List<string> urls = new List<string>();
            sheet.BigQuestionlist.ForEach(o =>
            {
                urls.AddRange(new[] { o.DirectionAudio, o.DirectionImage, o.SubQuestionAudio });
                o.SubQuestionList.ForEach(p => urls.AddRange(new[] { p.QuestionIamge, p.QuestionAudio }));
            });
            // Empty entries and duplicate URLs are dropped, so each file is downloaded once.
            urls = urls.Where(o => !string.IsNullOrEmpty(o)).Distinct().ToList();
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OnlineResource", sheet.Id.ToString());
            Directory.CreateDirectory(folder);
            using (WebClient wc = new WebClient())
            {
                for (int i = 0; i < urls.Count; i++)
                {
                    // The local name is the text after the last '/', so "res/a/1.mp3" is saved as
                    // 1.mp3; two URLs with the same last segment write to the same file, and a
                    // failed download throws with the percentage left part-way.
                    wc.DownloadFile(ExamServer.Url(urls[i]), Path.Combine(folder, urls[i].Substring(urls[i].LastIndexOf("/") + 1)));
                    // Integer percentage after each file, e.g. 3 of 7 files gives 42.
                    LoadPercent_New = (i + 1) * 100 / urls.Count;
                }
            }
            // Also covers a paper with no resources, where the loop never runs.
            LoadPercent_New = 100;
        }
    }
}
