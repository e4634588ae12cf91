using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ConverterCommunicationModels;
using Logging;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PointCloudProcessor
{
    /// <summary>
    /// Hosted service that takes the viewer's requests on the pipe ComGUIDs.PipeGUID: one
    /// connection carries one line of JSON in and one line of JSON back.
    /// </summary>
    internal class TaskServer : BackgroundService
    {
        private readonly TaskQueue _queue;
        private readonly ILogger<TaskServer> _logger;

        public TaskServer(TaskQueue queue, ILogger<TaskServer> logger)
        {
            _queue = queue;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // One pipe for the whole run, disconnected after each request, so that the pipe stays
            // open between two connections.
            using (var pipe = new NamedPipeServerStream(ComGUIDs.PipeGUID, PipeDirection.InOut, 1,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        await pipe.WaitForConnectionAsync(stoppingToken);
                        try
                        {
                            using (var reader = new StreamReader(pipe, leaveOpen: true))
                            using (var writer = new StreamWriter(pipe, leaveOpen: true) { AutoFlush = true })
                            {
                                var answer = HandleRequest(await reader.ReadLineAsync(stoppingToken));
                                await writer.WriteLineAsync(JsonSerializer.Serialize(answer));
                                // Disconnecting drops what the viewer hasn't read yet, so the
                                // server waits until the viewer has disconnected.
                                await reader.ReadLineAsync(stoppingToken);
                            }
                        }
                        finally
                        {
                            pipe.Disconnect();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // The host is stopping.
                    }
                    catch (Exception e)
                    {
                        LoggingSentry.CaptureExceptionAndMessage(e);
                        _logger.LogError(e, "Caught Exception while serving a request");
                    }
                }
            }

            _logger.LogInformation("Stopped TaskServer");
        }

        /// <summary>
        /// Returns whether the request was carried out; one that can't be read answers false.
        /// </summary>
        private bool HandleRequest(string line)
        {
            try
            {
                var request = JsonSerializer.Deserialize<TaskRequest>(line);
                switch (request.Type)
                {
                    case TaskRequest.RequestType.Add:
                        var item = request.Item ?? throw new InvalidDataException("Add request without an item");
                        item.Status = TaskItem.StatusCode.Queued;
                        // The task file lets the viewer list the item at once.
                        TaskReporting.ReportStatusChange(item);
                        _queue.Enqueue(item);
                        return true;
                    case TaskRequest.RequestType.Cancel:
                        if (_queue.Cancel(request.TaskId))
                            return true;
                        // The queue skips the cancelled item; its task file is removed here.
                        var queued = _queue.ToList().FirstOrDefault(i => i.Id == request.TaskId);
                        if (queued == null)
                            return false;
                        queued.Status = TaskItem.StatusCode.Cancelled;
                        TaskReporting.ReportStatusChange(queued);
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception e)
            {
                LoggingSentry.CaptureExceptionAndMessage(e);
                _logger.LogWarning(e, "Unreadable request: {Request}", line);
                return false;
            }
        }
    }
}
