namespace ConverterCommunicationModels
{
    /// <summary>
    /// One request of the viewer to the TaskServer, sent as one line of JSON.
    /// </summary>
    public class TaskRequest
    {
        public enum RequestType
        {
            Add,
            Cancel
        }

        public RequestType Type { get; set; }
        /// <summary>
        /// The item to queue, for Add.
        /// </summary>
        public TaskItem Item { get; set; }
        /// <summary>
        /// The id of the item to cancel, for Cancel.
        /// </summary>
        public string TaskId { get; set; }
    }
}
