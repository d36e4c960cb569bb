/*
 * Declares the callback the downloader uses to report its progress.
 */
namespace VELTALIX.Exam.AutoUpdater
{
    public interface IGetMessager
    {
        void DownloadProgBar(int progress, int max);
    }
}
