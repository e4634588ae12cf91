using System;
using System.IO;
using ConverterCommunicationModels;
using Xunit;

// The tests share TaskItem.TaskFileBase and the TaskServer's pipe name.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PointCloudProcessor.Tests
{
    /// <summary>
    /// Points TaskItem.TaskFileBase at a new temporary folder for one test.
    /// </summary>
    public abstract class TaskFolder : IDisposable
    {
        protected TaskFolder()
        {
            TaskItem.TaskFileBase = Path.Combine(Path.GetTempPath(), "PointCloudProcessor.Tests", Guid.NewGuid().ToString());
        }

        protected static string TaskFile(string id) => Path.Combine(TaskItem.TaskFileBase, TaskItem.FilenamePrefix + id + ".json");

        public void Dispose()
        {
            if (Directory.Exists(TaskItem.TaskFileBase))
                Directory.Delete(TaskItem.TaskFileBase, true);
        }
    }
}
