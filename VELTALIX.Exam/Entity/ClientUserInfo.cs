/*
 * Holds the signed-in student's id, grade name, class number, student number and name, shown in
 * the main window's header.
 */
namespace VELTALIX.Exam.Entity
{
    /// <summary>
    /// 登录的学生
    /// </summary>
    public class ClientUserInfo
    {
        public int Id { get; set; }
        public string GradeInfoName { get; set; }
        public string ClassNo { get; set; }
        public string StudentNo { get; set; }
        public string Name { get; set; }
    }
}
