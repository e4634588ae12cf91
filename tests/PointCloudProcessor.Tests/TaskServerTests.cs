using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ConverterCommunicationModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace PointCloudProcessor.Tests
{
    public class TaskServerTests : TaskFolder, IAsyncLifetime
    {
        private IHost _host;
        private TaskQueue _queue;

        public async Task InitializeAsync()
        {
            // Registered as App registers them.
            _host = Host.CreateDefaultBuilder()
                .ConfigureServices(services =>
                {
                    services.AddHostedService<TaskServer>();
                    services.AddSingleton<TaskQueue>();
                })
                .Build();
            await _host.StartAsync();
            _queue = _host.Services.GetRequiredService<TaskQueue>();
        }

        public async Task DisposeAsync()
        {
            await _host.StopAsync();
            _host.Dispose();
        }

        private static async Task<string> Send(string line)
        {
            using (var client = new NamedPipeClientStream(".", ComGUIDs.PipeGUID, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                await client.ConnectAsync(5000);
                var reader = new StreamReader(client);
                var writer = new StreamWriter(client) { AutoFlush = true };
                await writer.WriteLineAsync(line);
                return await reader.ReadLineAsync();
            }
        }

        private static Task<string> Send(TaskRequest request) => Send(JsonSerializer.Serialize(request));

        private async Task<TaskItem> Add()
        {
            var item = new TaskItem { Name = "scan", SourceFiles = { "scan.e57" } };
            Assert.Equal("true", await Send(new TaskRequest { Type = TaskRequest.RequestType.Add, Item = item }));
            return item;
        }

        [Fact]
        public async Task AddQueuesTheItemWithATaskFile()
        {
            var item = await Add();

            var reported = JsonSerializer.Deserialize<TaskItem>(File.ReadAllText(TaskFile(item.Id)));
            Assert.Equal(TaskItem.StatusCode.Queued, reported.Status);
            Assert.Equal("scan", reported.Name);
            var dequeued = await _queue.Dequeue(CancellationToken.None, 1000);
            Assert.Equal(item.Id, dequeued.Id);
        }

        [Fact]
        public async Task CancelOfAQueuedItemRemovesItsTaskFileAndDequeueSkipsIt()
        {
            var cancelled = await Add();
            var next = await Add();

            Assert.Equal("true", await Send(new TaskRequest { Type = TaskRequest.RequestType.Cancel, TaskId = cancelled.Id }));
            Assert.False(File.Exists(TaskFile(cancelled.Id)));
            Assert.Equal(next.Id, (await _queue.Dequeue(CancellationToken.None, 1000)).Id);
            Assert.Equal("false", await Send(new TaskRequest { Type = TaskRequest.RequestType.Cancel, TaskId = "unknown" }));
        }

        [Fact]
        public async Task CancelOfTheRunningItemCancelsTheStoppingToken()
        {
            var item = await Add();
            await _queue.Dequeue(CancellationToken.None, 1000);

            Assert.Equal("true", await Send(new TaskRequest { Type = TaskRequest.RequestType.Cancel, TaskId = item.Id }));
            Assert.True(_queue.StoppingToken.IsCancellationRequested);
        }

        [Fact]
        public async Task AnUnreadableRequestAnswersFalseAndTheNextIsServed()
        {
            Assert.Equal("false", await Send("not json"));
            Assert.Equal("false", await Send(new TaskRequest { Type = TaskRequest.RequestType.Add }));
            var item = await Add();
            Assert.Equal(item.Id, (await _queue.Dequeue(CancellationToken.None, 1000)).Id);
        }
    }
}
