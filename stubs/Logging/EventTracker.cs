// Stand-in for the maker's usage telemetry, which can't be had: events go to the local log file
// of Debugging instead of the maker's servers.
namespace Logging
{
    public class EventTracker
    {
        public enum Product
        {
            ProcessingService
        }

        public static EventTracker Inst { get; } = new EventTracker();

        public void TrackEvent(string name, string details)
        {
            Debugging.Write($"Event {name}: {details}");
        }

        public void Deinit()
        {
            Debugging.Write("Session ended");
        }
    }
}
