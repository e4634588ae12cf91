namespace ConverterCommunicationModels
{
    /// <summary>
    /// Names shared by the converter and the viewer.
    /// </summary>
    public static class ComGUIDs
    {
        /// <summary>
        /// Name of the mutex that keeps one converter process running.
        /// </summary>
        public const string PresenceGUID = "5806C5BE-3600-46FA-83A5-68D7E79FD16D";

        /// <summary>
        /// Name of the pipe on which the TaskServer takes requests.
        /// </summary>
        public const string PipeGUID = "9DC97E00-847C-438E-9543-5FD77C8A23B6";
    }
}
