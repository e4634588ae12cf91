using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using CLI;
using ConverterCommunicationModels;
using Logging;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PointCloudProcessor;

namespace PointCloudProcessor
{
    /// <summary>
    /// Hosted service that takes items from the TaskQueue one at a time, runs the converter, polls
    /// it every three seconds and reports status through files.
    /// </summary>
    internal class PointCloudConverterService : BackgroundService
    {
        private readonly TaskQueue _queue;
        private readonly ILogger<PointCloudConverterService> _logger;
        private readonly IHostApplicationLifetime _appLifeTime;
        private readonly GlobalConfig _config;
        private TaskItem _currentItem;

        /// <summary>
        /// Static so App can check before shutdown whether a conversion is running.
        /// </summary>
        public static bool IsProcessing;
        private List<JobGroup> _currentJobGroups = new List<JobGroup>();

        public PointCloudConverterService(TaskQueue queue, ILogger<PointCloudConverterService> logger, IHostApplicationLifetime appLifeTime, GlobalConfig config)
        {
            _logger = logger;
            _queue = queue;
            _config = config;
            _appLifeTime = appLifeTime;
        }

        // in CPP the LOD list implied the job order.
        // In C#, we currently work with predefined stages.
        // The current text output becomes a job by reading
        // the current job and stage declaration
        private static List<JobGroup> ReadJobGroups(CLI.Converter converter)
        {
            // Consecutive jobs of the same kind share one group; a kind that appears again later
            // starts a new group. Example: kinds A, A, B, A give three groups, A with two job
            // indices, B with one, A with one.
            var jobGroups = new List<JobGroup>();
            JobGroup currentJobGroup = null;
            foreach (var job in converter.jobs())
            {
                if (currentJobGroup == null || currentJobGroup.JobKind != job.mKind)
                {
                    currentJobGroup = new JobGroup(job.mKind);
                    jobGroups.Add(currentJobGroup);
                }

                currentJobGroup.JobIndices.Add(job.mIndex);
            }

            return jobGroups;
        }

        // job progress = avg(stage progress)
        private static List<TaskJobInfo> ReadJobs(CLI.Converter converter, List<JobGroup> jobGroups)
        {
            // One entry per group in group order, so list positions match the group index reported
            // as CurrentJobIndex.
            var jobs = new List<TaskJobInfo>();
            foreach (var jobGroup in jobGroups)
            {
                jobs.Add(new TaskJobInfo
                {
                    Name = JobKindDisplayName(jobGroup.JobKind),
                    Progress = ReadJobProgress(converter, jobGroup)
                });
            }

            return jobs;
        }

        private static int? ReadJobProgress(CLI.Converter converter, JobGroup jobGroup)
        {
            var progress = ReadJobProgressValue(converter, jobGroup);
            if (!progress.HasValue)
                return null;
            // Rounded to a whole percent; null while no stage in the group reports progress.
            return (int)Math.Round(progress.Value);
        }

        private static double? ReadJobProgressValue(CLI.Converter converter, JobGroup jobGroup)
        {
            double progressSum = 0;
            int count = 0;
            foreach (var jobIndex in jobGroup.JobIndices)
            {
                // each stage per job is equally weighted
                var stageProgress = converter.jobProgress(jobIndex);
                // Stages without a value are left out of the average instead of counting as zero.
                // Example: 100, none and 50 give 75.
                if (!stageProgress.HasValue)
                    continue;

                progressSum += stageProgress.Value;
                count += 1;
            }

            // Avoids dividing by zero when no stage has reported yet.
            if (count == 0)
                return null;

            return progressSum / count;
        }

        private static (int? jobIndex, string stageName) ReadCurrentJobProgressState(CLI.Converter converter, List<JobGroup> jobGroups)
        {
            // The first step with no progress or below 100 counts as current; the returned index
            // is a group index, not a converter job index.
            for (int jobGroupIndex = 0; jobGroupIndex < jobGroups.Count; jobGroupIndex++)
            {
                foreach (var jobIndex in jobGroups[jobGroupIndex].JobIndices)
                {
                    foreach (var step in converter.steps(jobIndex))
                    {
                        if (!step.mProgress.HasValue || step.mProgress.Value < 100)
                            return (jobGroupIndex, step.mName);
                    }
                }
            }

            // All steps finished or no groups at all: nothing is current.
            return (null, null);
        }

        private static string StageDisplayName(string stageName)
        {
            switch (stageName)
            {
                case "E57ScanPanoramaExport":
                    return "Panos from E57";
                case "E57ImageExport":
                    return "Images from E57";
                case "E57ToLas":
                    return "Prepare E57";
                case "ReCapScanPanoramaExport":
                    return "Panos from ReCap";
                case "ReCapToLas":
                    return "Prepare ReCap";
                case "RieglToLas":
                    return "Prepare Riegl";
                case "ZfToLas":
                    return "Prepare Z+F";
                case "Copy":
                    return "Copy";
                case "Move":
                    return "Move";
                default:
                    // Unknown stage names are shown unchanged; a null name stays null.
                    return stageName;
            }
        }

        private static string JobKindDisplayName(JobKind jobKind)
        {
            switch (jobKind)
            {
                case JobKind.Copy:
                    return "Copying";
                case JobKind.Preprocessing:
                    return "Preparing";
                case JobKind.PointCloudCreation:
                    return "Building Point Cloud";
                case JobKind.PostProcessing:
                    return "Finalizing Point Cloud";
                case JobKind.Panos:
                    return "Exporting Panoramas";
                default:
                    return "Processing";
            }
        }

        private class JobGroup
        {
            public JobGroup(JobKind jobKind)
            {
                JobKind = jobKind;
            }

            public JobKind JobKind { get; }
            public List<int> JobIndices { get; } = new List<int>();
        }

        private async Task ProcessItem(TaskItem item, CancellationToken stoppingToken)
        {
            TrackedEventsProcessor.ConversionStarted(item);
            // copy source path to another place where the file
            // will be processed
            // copy / merge side files (e57.las, recap.e57)
            // potentially also copy to a temp folder (insert mode)

            var targetPath = System.IO.Path.Combine(item.OutputBasePath, item.OutputDir);

            var converter = new Converter(item.ProcessingPath, targetPath);
            converter.setFilesToConvert(item.SourceFiles.ToArray());
            // The group layout is built once after the files are set and reused on every progress
            // poll.
            _currentJobGroups = ReadJobGroups(converter);
            _logger.LogDebug("Prepared {JobGroupCount} job groups.", _currentJobGroups.Count);

            // -1 marks the progress as unknown for readers of the progress file.
            var status = new StatusInfo
            {
                Status = TaskItem.StatusCode.Processing,
                TaskId = item.Id,
                PercentDone = -1
            };
            try
            {
                // One might want to cancel the processing queue before cancelling the current item
                // Earlier, it was checked, if thet processing was cancelled, only then it was handled
                // That leads to crashes when the token was signaled before the try block
                // Thus, the cancellation needs to be enclosed into the try block.
                // It was tried by signalling the token within the Cancelled Execution
                // thread / task. This pattern failed in jumping back into this task.
                try
                {
                    // One wouldn't want the system goes to sleep whilst the point cloud is being processed.
                    // Note this needs to be inside try and not at a method outside of the try block.
                    SystemSleepPrevention.PreventSleep();
                    // Read by App.AskShutdown to decide whether to warn before exiting.
                    IsProcessing = true;

                    // runAsync returns at once; the loop polls the converter until it stops.
                    converter.runAsync();
                    while (!converter.isStopped())
                    {
                        var percentageDone = converter.progress();
                        // Progress may exist without a percentage; -1 is reported then.
                        if (converter.hasProgress())
                        {
                            status.PercentDone = percentageDone ?? -1;
                            status.Jobs = ReadJobs(converter, _currentJobGroups);
                            var currentJobProgressState = ReadCurrentJobProgressState(converter, _currentJobGroups);
                            status.CurrentJobIndex = currentJobProgressState.jobIndex;
                            status.CurrentStepName = StageDisplayName(currentJobProgressState.stageName);

                            // The item mirrors the job details so its task file carries the same
                            // state as the progress file.
                            item.Jobs = status.Jobs;
                            item.CurrentJobIndex = status.CurrentJobIndex;
                            item.CurrentStepName = status.CurrentStepName;
                            TaskReporting.ReportProgress(status, item);
                        }
                        else if (status.PercentDone != -1)
                        {
                            // Clear stale processing information after the converter result file
                            // disappeared, otherwise processing tasks can look stuck even though
                            // the item status has already advanced to postprocessing.
                            status.PercentDone = -1;
                            status.Jobs = null;
                            status.CurrentJobIndex = null;
                            status.CurrentStepName = null;

                            item.Jobs = null;
                            item.CurrentJobIndex = null;
                            item.CurrentStepName = null;
                            TaskReporting.ReportProgress(status, item);
                        }

                        // Three-second poll; the delay throws TaskCanceledException when the queue
                        // token fires, which leads into the cancel path below.
                        await Task.Delay(3000, stoppingToken);
                    }
                }
                catch (TaskCanceledException)
                {
                    // Only a request: the converter keeps running while it winds down, so the loop
                    // below waits for it.
                    converter.requestCancellation();

                    // Cancelling is reported with the last known job details so readers keep
                    // showing where it stopped.
                    item.Status = TaskItem.StatusCode.Cancelling;
                    item.Jobs = status.Jobs;
                    item.CurrentJobIndex = status.CurrentJobIndex;
                    item.CurrentStepName = status.CurrentStepName;
                    TaskReporting.ReportStatusChange(item);

                    // Wait until the converter is done
                    while (converter.isRunning())
                    {
                        // No token here, so this wait can't be cut short by the same cancellation.
                        await Task.Delay(1000);
                    }
                }
            }
            finally
            {
                // Runs on every way out of the try, including exceptions, so the system may sleep
                // again.
                SystemSleepPrevention.AllowSleep();
            }

            // should always be the case if the main thread has been stopped
            if (converter.isCompleted())
            {
                // create thumbnail image
                Thumbnail.create(targetPath, 540, 300);

                // write out info file
                WriteInfoFile(targetPath, item);
            }

            // indicate in the Application that it is no longer processing
            IsProcessing = false;

            // Maps the final converter state onto the item, shows a balloon and rewrites or
            // removes the report files.
            EvaluateProcessResult(converter.state(), converter.resultCode(), converter.failedReason(), item);
            // A missing duration estimate is reported as 0.
            await TrackedEventsProcessor.ConversionEnded(item, converter.resultCode(), converter.estimatedTotalDuration() ?? 0);
        }

        private void WriteInfoFile(string outputPath, TaskItem item)
        {
            // ConversionEnd is the local time at which the file is written.
            var info = new PointCloudDescription
            {
                Version = 1,
                Name = item.Name,
                InputFiles = item.SourceFiles,
                ConversionStart = item.StartDate,
                ConversionEnd = DateTime.Now
            };


            var json = JsonSerializer.Serialize(info, new JsonSerializerOptions()
            {
                WriteIndented = true
            });

            var fn = System.IO.Path.Combine(outputPath, "info.json");
            // FileMode.Create replaces an existing info.json; FileShare.Read lets readers open it
            // while it's written.
            using (var fs = new System.IO.FileStream(fn, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read))
            using (var os = new System.IO.StreamWriter(fs))
            {
                os.Write(json);
                os.Flush();
            }
        }


        private void EvaluateProcessResult(JobState state, ConverterResult resultCode, string failedReason, TaskItem item)
        {
            // state is either success or failed at this point.
            switch (state)
            {
                // Only errors store a result code and reason; other states leave both unchanged.
                case JobState.Success:
                    item.Status = TaskItem.StatusCode.Success;
                    break;
                case JobState.Cancelled:
                    item.Status = TaskItem.StatusCode.Cancelled;
                    break;
                case JobState.Error:
                    item.Status = TaskItem.StatusCode.Failed;
                    item.ResultCode = (int)resultCode;
                    item.FailedReason = failedReason;
                    break;
                // Any other state leaves the item status as it was.
                default:
                    break;
            }
            // The balloon is shown on the UI dispatcher and blocks until done; without a current
            // application no balloon appears.
            System.Windows.Application.Current?.Dispatcher.Invoke(() => SendStatusMessage(state, item));


            // Success and Cancelled delete the task file, other states rewrite it; the progress
            // file is removed either way.
            TaskReporting.ReportStatusChange(item);
            TaskReporting.CleanUpProgressReport(item);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Is true if the app was started with the /S parameter for which the app can shutdown when no
            // more jobs are in the queue
            bool autoShutdown = false;
            // autoShutdown starts false, so the first wait has no timeout; the /S setting only
            // takes effect after one item has been processed.
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // With auto shutdown the wait gives up after 5 seconds without a new item and
                    // returns null; otherwise it waits without limit.
                    _currentItem = await _queue.Dequeue(stoppingToken, autoShutdown ? 5000 : Timeout.Infinite);
                    if (_currentItem == null)
                    {
                        if (autoShutdown)
                        {
                            // Stopping the host also shuts down the app through the
                            // ApplicationStopping callback registered in App.
                            _appLifeTime.StopApplication();
                            break;
                        }
                        else
                            continue;
                    }

                    _currentItem.StartDate = DateTime.Now;
                    _currentItem.Status = TaskItem.StatusCode.Processing;
                    TaskReporting.ReportStatusChange(_currentItem);

                    // Uses the queue's token so that a cancel request for this item can stop it.
                    await ProcessItem(_currentItem, _queue.StoppingToken);
                    _logger.LogInformation("Finished working on " + _currentItem?.Name);
                    // A finished item is no longer current, so a later stop leaves its report alone.
                    _currentItem = null;
                    // A fresh token source is needed because a cancelled one stays cancelled.
                    _queue.ResetCancel();
                    autoShutdown = _config.AutoShutdown;
                }
                catch (OperationCanceledException)
                {
                    // Prevent throwing if stoppingToken was signaled
                    // Operation was cancelled because the stop token was signaled.
                }
                catch (Exception e)
                {
                    LoggingSentry.CaptureExceptionAndMessage(e);
                    _logger.LogError(e, "Caught Exception while processing");
                    // Processing ended with an error, so the flag and the cancel token are reset as
                    // after a finished item.
                    IsProcessing = false;
                    _queue.ResetCancel();
                }
            }

            _logger.LogInformation("Stopped Processor");
        }

        /// <summary>
        /// Reports the current item as Cancelled, which deletes its task file, cancels its
        /// conversion and stops the processing loop.
        /// </summary>
        public override Task StopAsync(CancellationToken token)
        {
            // tell the listening Explorer GUI that the task was stopped
            if (_currentItem != null)
            {
                _currentItem.Status = TaskItem.StatusCode.Cancelled;
                TaskReporting.ReportStatusChange(_currentItem);
            }

            _queue.CancelCurrent();
            return base.StopAsync(token);
        }

        // use this method to ensure the dispatcher thread shows the messages
        void SendStatusMessage(JobState state, TaskItem item)
        {
            // Cancelled conversions show no balloon.
            switch (state)
            {
                case JobState.Success:
                    {
                        App.Icon.ShowNotification("Conversion successful",
                            $"Your point cloud {item.Name} was successfully converted and is ready to use.",
                            H.NotifyIcon.Core.NotificationIcon.Info);
                    }
                    break;
                case JobState.Cancelled:
                    break;
                case JobState.Error:
                    {
                        App.Icon.ShowNotification("Conversion failed",
                            $"Conversion of the point cloud {item.Name} failed. Please open the point clouds overview to learn more.",
                            H.NotifyIcon.Core.NotificationIcon.Error);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
