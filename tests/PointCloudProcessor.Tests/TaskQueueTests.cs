using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PointCloudProcessor.Tests
{
    public class TaskQueueTests
    {
        [Fact]
        public async Task DequeueOnAnEmptyQueueTimesOutWithNull()
        {
            Assert.Null(await new TaskQueue().Dequeue(CancellationToken.None, 100));
        }

        [Fact]
        public void ResetCancelGivesATokenThatIsNotCancelled()
        {
            var queue = new TaskQueue();
            queue.CancelCurrent();
            Assert.True(queue.StoppingToken.IsCancellationRequested);

            queue.ResetCancel();
            Assert.False(queue.StoppingToken.IsCancellationRequested);
        }
    }
}
