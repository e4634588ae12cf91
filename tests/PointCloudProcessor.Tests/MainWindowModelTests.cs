using System.IO;
using System.Linq;
using ConverterCommunicationModels;
using UIComponents;
using Xunit;

namespace PointCloudProcessor.Tests
{
    public class MainWindowModelTests : TaskFolder
    {
        [Fact]
        public void RefreshListsTheTaskFiles()
        {
            var queued = new TaskItem { Name = "queued", Status = TaskItem.StatusCode.Queued };
            var failed = new TaskItem { Name = "failed", Status = TaskItem.StatusCode.Failed };
            TaskReporting.ReportStatusChange(queued);
            TaskReporting.ReportStatusChange(failed);
            TaskReporting.ReportProgress(new StatusInfo { TaskId = queued.Id }, queued);
            // A task file that is still being written can't be read yet.
            File.WriteAllText(TaskFile("partial"), "{\"Name\":");

            var model = new MainWindowModel();
            model.Refresh();

            Assert.Equal(
                new[] { ("failed", TaskItem.StatusCode.Failed), ("queued", TaskItem.StatusCode.Queued) },
                model.Tasks.Select(t => (t.Name, t.Status)).OrderBy(t => t.Name));
        }
    }
}
