using System.IO;
using System.Text.Json;
using ConverterCommunicationModels;
using Xunit;

namespace PointCloudProcessor.Tests
{
    public class TaskReportingTests : TaskFolder
    {
        [Fact]
        public void AFailedItemKeepsItsTaskFileAndASuccessfulOneRemovesIt()
        {
            var item = new TaskItem { Status = TaskItem.StatusCode.Failed, FailedReason = "Source file missing" };
            TaskReporting.ReportStatusChange(item);

            var reported = JsonSerializer.Deserialize<TaskItem>(File.ReadAllText(TaskFile(item.Id)));
            Assert.Equal(TaskItem.StatusCode.Failed, reported.Status);
            Assert.Equal("Source file missing", reported.FailedReason);

            item.Status = TaskItem.StatusCode.Success;
            TaskReporting.ReportStatusChange(item);
            Assert.False(File.Exists(TaskFile(item.Id)));
        }

        [Fact]
        public void ProgressIsWrittenAndCleanedUp()
        {
            var item = new TaskItem();
            var progressFile = Path.Combine(TaskItem.TaskFileBase, StatusInfo.FilenamePrefix + item.Id + ".json");
            TaskReporting.ReportProgress(new StatusInfo { TaskId = item.Id, PercentDone = 40 }, item);

            Assert.Equal(40, JsonSerializer.Deserialize<StatusInfo>(File.ReadAllText(progressFile)).PercentDone);

            TaskReporting.CleanUpProgressReport(item);
            Assert.False(File.Exists(progressFile));
        }
    }
}
