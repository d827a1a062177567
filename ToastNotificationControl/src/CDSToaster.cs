using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DotNetCommon.Utils;
using ElriNex;
using JalraLia.NET.Common.Utils;
using ToastNotificationControl.Enums;
using ToastNotificationControl.ViewModels;
using ToastNotificationControl.Views;

namespace ToastNotificationControl
{
    /// <summary>
    /// Shows the file-transfer toasts in one window in the corner of the screen. Calls come on the
    /// service's threads and are carried out on the UI thread, in order. Each map is a
    /// SerializableMap string whose "tag" names the toast: a task id, or the device id of an
    /// authorization or browsing toast. A later map with the same tag changes that toast.
    /// </summary>
    public class CDSToaster
    {
        private readonly ContainerWindowVM _container;
        private ToastContainerWindow _window;

        public CDSToaster(IToastActionHandler handler)
        {
            _container = new ContainerWindowVM(handler);
        }

        public void DisplayToast(DTToastTemplateType type, string map)
        {
            ThreadHelper.ExecuteInMainDispatcher(() => Display(type, ReadMap(map)));
        }

        /// <summary>
        /// A backup another device makes to this one; the handler knows the task by the tag, so its
        /// toast is shown like any other.
        /// </summary>
        public void DisplayBackupToast(DTToastTemplateType type, string map, TBackupTaskBaseInfo info)
        {
            DisplayToast(type, map);
        }

        public void ModifyToast(string map)
        {
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                Dictionary<string, string> values = ReadMap(map);
                values.TryGetValue("tag", out string tag);
                int.TryParse(tag, out int taskId);
                TaskVM task = _container.FindTask(taskId, tag);
                if (task != null)
                    Fill(task, values);
            });
        }

        public void RemoveToast(int taskId)
        {
            ThreadHelper.ExecuteInMainDispatcher(() => _container.RemoveTask(taskId));
        }

        /// <summary>
        /// The toast of the device the tag names, or else of the task (a backup's id comes as text).
        /// </summary>
        public void RemoveToast(string tag)
        {
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                int.TryParse(tag, out int taskId);
                _container.Tasks.Remove(_container.FindTask(0, tag) ?? _container.FindTask(taskId, tag));
            });
        }

        private void Display(DTToastTemplateType type, Dictionary<string, string> values)
        {
            if (_window == null)
                _window = new ToastContainerWindow(_container);

            values.TryGetValue("tag", out string tag);
            int taskId = 0;
            if (type != DTToastTemplateType.Authorization && type != DTToastTemplateType.CancelAuthorization && type != DTToastTemplateType.BeingBrowsed)
                int.TryParse(tag, out taskId);
            // A send whose preparation toast was closed shows its result only.
            if (_container.SilentTasks.ContainsKey(taskId))
            {
                if (type != DTToastTemplateType.SendTaskResult)
                    return;
                _container.SilentTasks.TryRemove(taskId, out _);
            }

            TaskVM task = _container.FindTask(taskId, tag) ?? new TaskVM(_container, taskId) { DeviceId = taskId == 0 ? tag : null };
            Fill(task, values);
            task.Type = type;
            if (!_container.Tasks.Contains(task))
                _container.Tasks.Add(task);
        }

        private static void Fill(TaskVM task, Dictionary<string, string> values)
        {
            foreach (KeyValuePair<string, string> pair in values)
            {
                switch (pair.Key)
                {
                    case "name":
                    case "title":
                        task.Name = pair.Value;
                        break;
                    case "ip":
                        task.Ip = pair.Value;
                        break;
                    case "authType":
                        task.AuthType = (FileTransfer.eAuthType)int.Parse(pair.Value);
                        break;
                    case "msg":
                        task.Message = pair.Value;
                        break;
                    case "progressTitle":
                    case "lastfile":
                        task.CurFileName = pair.Value;
                        break;
                    case "progressStatus":
                        task.StatusText = pair.Value;
                        break;
                    case "progressValue":
                        // A fraction written with a dot, e.g. "0.37"; empty when a file starts.
                        task.FileProgress = pair.Value == "" ? 0 : (int)Math.Round(double.Parse(pair.Value, CultureInfo.InvariantCulture) * 100);
                        break;
                    case "progressNumberOf":
                        task.ProgressNumberOf = pair.Value;
                        break;
                    case "repeatTask":
                        task.RepeatTask = bool.Parse(pair.Value);
                        break;
                    case "deviceid":
                        task.DeviceId = pair.Value;
                        break;
                    case "log":
                        task.LogEntries = ReadLog(pair.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// The file lines of a finished task, kept under "0", "1"... as maps of path, err and type;
        /// errors come first.
        /// </summary>
        private static List<TaskVM.LogEntry> ReadLog(string map)
        {
            Dictionary<string, string> lines = ReadMap(map);
            var log = new List<TaskVM.LogEntry>();
            for (int i = 0; lines.TryGetValue(i.ToString(), out string line); i++)
            {
                Dictionary<string, string> entry = ReadMap(line);
                log.Add(new TaskVM.LogEntry(entry["path"], entry["err"], (TaskVM.LogEntry.ErrorType)int.Parse(entry["type"])));
            }
            return log.OrderBy(entry => entry).ToList();
        }

        private static Dictionary<string, string> ReadMap(string map)
        {
            var values = new SerializableMap();
            values.LoadMap(map ?? "");
            return values.GetMap();
        }
    }
}
