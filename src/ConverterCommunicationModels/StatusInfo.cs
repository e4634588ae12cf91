using System.Collections.Generic;

namespace ConverterCommunicationModels
{
    /// <summary>
    /// Progress of the running item; its progress file is the JSON of this class.
    /// </summary>
    public class StatusInfo
    {
        public const string FilenamePrefix = "progress_";

        public string TaskId { get; set; }
        public TaskItem.StatusCode Status { get; set; }
        /// <summary>
        /// -1 while the progress is unknown.
        /// </summary>
        public int PercentDone { get; set; }
        public List<TaskJobInfo> Jobs { get; set; }
        public int? CurrentJobIndex { get; set; }
        public string CurrentStepName { get; set; }
    }
}
