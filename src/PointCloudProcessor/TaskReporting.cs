/*
 * Publishes task state to other processes through JSON files in the shared task folder, one item
 * file and one progress file per task id. ReportStatusChange rewrites or deletes the item file,
 * ReportProgress overwrites the progress file on each poll, and CleanUpProgressReport deletes it
 * once an item is evaluated. Write and delete failures are swallowed, so reporting never
 * interrupts processing.
 */
using System.Text.Json;
using ConverterCommunicationModels;

namespace PointCloudProcessor
{
    class TaskReporting
    {
        /// <summary>
        /// Communicating the progress of a task (via files)
        /// </summary>
        /// <param name="item"></param>
        public static void ReportStatusChange(TaskItem item)
        {
            TaskItem.EnsureLocation();

            string fn = System.IO.Path.Combine(TaskItem.TaskFileBase, TaskItem.FilenamePrefix + item.Id + ".json");
            // Successful or cancelled items leave no item file, so its absence marks the end;
            // failed and cancelling items keep theirs with the result.
            if (item.Status == TaskItem.StatusCode.Success || item.Status == TaskItem.StatusCode.Cancelled)
            {
                // Deleting a file that doesn't exist is not an error; other delete failures are
                // ignored like write failures.
                try
                {
                    System.IO.File.Delete(fn);
                }
                catch
                {

                }
                return;
            }

            // The timestamp is set before serializing so readers see when the file was last
            // written.
            item.UpdateDate = System.DateTime.Now;
            string status = JsonSerializer.Serialize(item);
            try
            {
                // FileMode.Create truncates the previous content, and FileShare.Read lets readers
                // open the file while it is being written.
                using (System.IO.FileStream fs = new System.IO.FileStream(fn, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read))
                {
                    System.IO.StreamWriter os = new System.IO.StreamWriter(fs);
                    os.Write(status);
                    os.Flush();
                }
            }
            catch
            {

            }
        }

        public static void ReportProgress(StatusInfo status, TaskItem item)
        {
            TaskItem.EnsureLocation();

            // The StatusInfo prefix keeps the progress file apart from the item file that shares
            // the same id.
            string fn = System.IO.Path.Combine(TaskItem.TaskFileBase, StatusInfo.FilenamePrefix + item.Id + ".json");
            var str = JsonSerializer.Serialize(status);
            try
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(fn, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read))
                {
                    System.IO.StreamWriter os = new System.IO.StreamWriter(fs);
                    os.Write(str);
                    os.Flush();
                }
            }
            catch
            {

            }
        }

        public static void CleanUpProgressReport(TaskItem item)
        {
            var fn = System.IO.Path.Combine(TaskItem.TaskFileBase, StatusInfo.FilenamePrefix + item.Id + ".json");
            // Status file is only available if the task finished properly
            try
            {
                if (System.IO.File.Exists(fn)) System.IO.File.Delete(fn);
            }
            catch
            {

            }
        }
    }
}
