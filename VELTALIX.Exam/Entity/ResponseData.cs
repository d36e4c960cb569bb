/*
 * Wraps a server reply: a success flag, a message and a typed payload.
 */
namespace VELTALIX.Exam.Entity
{
    /// <summary>
    /// 服务器返回
    /// </summary>
    public class ResponseData<T>
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
