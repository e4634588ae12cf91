// Stand-in for the maker's native point cloud converter (a C++/CLI wrapper), which can't be had.
// It builds no point cloud: it copies the source files into the processing folder and moves them
// into the target folder, reporting jobs, steps and progress as the service reads them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CLI
{
    public enum JobKind { Copy, Preprocessing, PointCloudCreation, PostProcessing, Panos }

    public enum JobState { Idle, Running, Success, Cancelled, Error }

    public enum ConverterResult { Success, Cancelled, SourceFileMissing, ConversionFailed }

    public class Job
    {
        public JobKind mKind;
        public int mIndex;
    }

    public class Step
    {
        public string mName;
        /// <summary>
        /// 0 to 100; null before the step starts.
        /// </summary>
        public double? mProgress;
        internal Action mWork;
    }

    public class Converter
    {
        private readonly string _processingPath;
        private readonly string _targetPath;
        private readonly List<Job> _jobs = new List<Job>();
        private readonly List<List<Step>> _steps = new List<List<Step>>();
        private volatile JobState _state = JobState.Idle;
        private volatile bool _cancelRequested;
        private ConverterResult _resultCode = ConverterResult.Success;
        private string _failedReason;
        private DateTime _start;
        private DateTime _end;

        public Converter(string processingPath, string targetPath)
        {
            _processingPath = processingPath;
            _targetPath = targetPath;
        }

        /// <summary>
        /// One Copy job per file into the processing folder, then one PostProcessing job that
        /// moves the copies into the target folder.
        /// </summary>
        public void setFilesToConvert(string[] files)
        {
            var copies = new List<string>();
            foreach (var file in files)
            {
                var copy = Path.Combine(_processingPath, Path.GetFileName(file));
                copies.Add(copy);
                AddJob(JobKind.Copy, "Copy", () =>
                {
                    if (!File.Exists(file))
                        throw new FileNotFoundException("Source file missing: " + file, file);
                    Directory.CreateDirectory(_processingPath);
                    File.Copy(file, copy, true);
                });
            }

            AddJob(JobKind.PostProcessing, "Move", () =>
            {
                Directory.CreateDirectory(_targetPath);
                foreach (var copy in copies)
                    File.Move(copy, Path.Combine(_targetPath, Path.GetFileName(copy)), true);
            });
        }

        private void AddJob(JobKind kind, string stepName, Action work)
        {
            _jobs.Add(new Job { mKind = kind, mIndex = _jobs.Count });
            _steps.Add(new List<Step> { new Step { mName = stepName, mWork = work } });
        }

        public List<Job> jobs() => _jobs;

        public List<Step> steps(int jobIndex) => _steps[jobIndex];

        /// <summary>
        /// Mean of the job's steps that have progress; null when none has.
        /// </summary>
        public double? jobProgress(int jobIndex)
        {
            var started = _steps[jobIndex].Where(s => s.mProgress.HasValue).ToList();
            if (started.Count == 0)
                return null;
            return started.Average(s => s.mProgress.Value);
        }

        public void runAsync()
        {
            _start = DateTime.Now;
            _state = JobState.Running;
            Task.Run(Run);
        }

        private void Run()
        {
            var state = JobState.Success;
            try
            {
                foreach (var step in _steps.SelectMany(s => s))
                {
                    if (_cancelRequested)
                    {
                        _resultCode = ConverterResult.Cancelled;
                        state = JobState.Cancelled;
                        break;
                    }

                    step.mProgress = 0;
                    step.mWork();
                    step.mProgress = 100;
                }
            }
            catch (FileNotFoundException e)
            {
                state = JobState.Error;
                _resultCode = ConverterResult.SourceFileMissing;
                _failedReason = e.Message;
            }
            catch (Exception e)
            {
                state = JobState.Error;
                _resultCode = ConverterResult.ConversionFailed;
                _failedReason = e.Message;
            }

            _end = DateTime.Now;
            _state = state;
        }

        public void requestCancellation()
        {
            _cancelRequested = true;
        }

        public bool isRunning() => _state == JobState.Running;

        public bool isStopped() => _state == JobState.Success || _state == JobState.Cancelled || _state == JobState.Error;

        public bool isCompleted() => _state == JobState.Success;

        public bool hasProgress() => _state == JobState.Running;

        /// <summary>
        /// Percent of the steps done; null before the run.
        /// </summary>
        public int? progress()
        {
            if (_state == JobState.Idle)
                return null;
            var all = _steps.SelectMany(s => s).ToList();
            return all.Count(s => s.mProgress == 100) * 100 / all.Count;
        }

        public JobState state() => _state;

        public ConverterResult resultCode() => _resultCode;

        public string failedReason() => _failedReason;

        /// <summary>
        /// Seconds from the start to the stop; null until stopped.
        /// </summary>
        public double? estimatedTotalDuration()
        {
            if (!isStopped())
                return null;
            return (_end - _start).TotalSeconds;
        }
    }
}
