/*
 * Posts the student number and password as JSON to the login endpoint. When the server reports
 * success, it fetches that student's papers and stores the user, the user Id and the paper list in
 * static state for the rest of the program.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using VELTALIX.Exam.Entity;

namespace VELTALIX.Exam.BLL
{
    /// <summary>
    /// 学生登录
    /// </summary>
    public class UserLoginBLL
    {
        /// <summary>
        /// 登录学生的Id
        /// </summary>
        public static int userId;

        /// <summary>
        /// 登录，成功后记下学生及其可选试卷
        /// </summary>
        public static ResponseData<ClientUserInfo> Login(string studentNo, string password)
        {
            string body = JsonConvert.SerializeObject(new { StudentNo = studentNo, Password = password });
            var response = ExamServer.Post<ResponseData<ClientUserInfo>>("api/login", Encoding.UTF8.GetBytes(body), "application/json");
            if (response.Success)
            {
                // The papers are fetched before any state is stored, so an exception here leaves
                // the previous user in place; the paper list is stored without checking the
                // success flag of that reply.
                var papers = ExamServer.Get<ResponseData<List<ExaminationSheet>>>("api/papers?userId=" + response.Data.Id);
                userId = response.Data.Id;
                Global.LoginUser = response.Data;
                Global.Examinations = papers.Data;
            }
            return response;
        }
    }
}
