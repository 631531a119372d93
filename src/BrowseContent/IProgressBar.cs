/*
 * Contract for a progress display: it accepts a progress value and reports whether it has been
 * closed.
 */
namespace TaltaTor.BrowseContent
{
    internal interface IProgressBar
    {
        void SetProgress(double p_progress);
        bool IsClosed();
    }
}
