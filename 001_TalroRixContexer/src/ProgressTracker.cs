/*
 * Sends one progress step to the notifier for each interval of raw advances. StartProgress must
 * run before AdvanceProgress, because it sets the interval and resets the count.
 */
namespace TalroRix.Contexer
{
    internal class ProgressTracker
    {
        private readonly IProgressNotifier _notifier;
        private int _intervalSize = 0;
        private readonly int _intervalSteps;
        private int _passedsteps = 0;
        internal ProgressTracker(IProgressNotifier notifier, int intervalSteps)
        {
            _notifier = notifier;
            _intervalSteps = intervalSteps;
        }

        internal void StartProgress(int totalSize)
        {
            // With totalSize 1000 and 100 steps, the interval is 10. With totalSize 50, the
            // interval is 0, so the range becomes 50 and every advance notifies.
            _intervalSize = totalSize / _intervalSteps;
            _notifier.SetProgressStart(_intervalSize == 0 ? totalSize : _intervalSteps);
            _passedsteps = 0;
        }

        internal void AdvanceProgress()
        {
            _passedsteps++;
            if(_intervalSize==0 || _passedsteps%_intervalSize==0)
             _notifier.SetProgressAdd();
        }

        internal void EndProgress()
        {
            _notifier.SetProgressEnd();
        }
    }
}
