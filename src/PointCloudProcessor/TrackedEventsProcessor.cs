using System.Threading.Tasks;
using CLI;
using ConverterCommunicationModels;
using Logging;

namespace PointCloudProcessor
{
    /// <summary>
    /// Usage events of a conversion, written through the EventTracker.
    /// </summary>
    internal static class TrackedEventsProcessor
    {
        public static void ConversionStarted(TaskItem item)
        {
            EventTracker.Inst.TrackEvent("ConversionStarted",
                $"id={item.Id} name={item.Name} sourceFiles={item.SourceFiles?.Count ?? 0}");
        }

        /// <summary>
        /// The task completes when the event is written.
        /// </summary>
        public static Task ConversionEnded(TaskItem item, ConverterResult result, double durationSeconds)
        {
            EventTracker.Inst.TrackEvent("ConversionEnded",
                $"id={item.Id} status={item.Status} result={result} duration={durationSeconds:0.#}s");
            return Task.CompletedTask;
        }
    }
}
