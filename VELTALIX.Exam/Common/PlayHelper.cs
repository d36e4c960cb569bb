namespace VELTALIX.Exam.Common
{
    /// <summary>
    /// 播放帮助（答题页创建，暂无成员）
    /// </summary>
    public class PlayHelper
    {
    }
}
