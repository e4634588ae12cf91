using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using ConverterCommunicationModels;

namespace UIComponents
{
    /// <summary>
    /// The point clouds overview: the items whose task files the converter keeps.
    /// </summary>
    public class MainWindowModel
    {
        /// <summary>
        /// Whether the overview may offer to insert a point cloud.
        /// </summary>
        public bool CanInsert { get; set; }

        public ObservableCollection<TaskItem> Tasks { get; } = new ObservableCollection<TaskItem>();

        /// <summary>
        /// Reloads Tasks from the task files; a file that can't be read now is left for the next
        /// refresh.
        /// </summary>
        public void Refresh()
        {
            TaskItem.EnsureLocation();
            var items = new List<TaskItem>();
            foreach (var fn in Directory.GetFiles(TaskItem.TaskFileBase, TaskItem.FilenamePrefix + "*.json"))
            {
                try
                {
                    items.Add(JsonSerializer.Deserialize<TaskItem>(File.ReadAllText(fn)));
                }
                catch (IOException)
                {
                }
                catch (JsonException)
                {
                }
            }

            Tasks.Clear();
            foreach (var item in items)
                Tasks.Add(item);
        }
    }
}
