using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using ToastNotificationControl.Enums;

namespace ToastNotificationControl.ViewModels
{
    /// <summary>
    /// The toasts on screen, newest last. A toast belongs to a task id, or to a device id when its
    /// task id is 0.
    /// </summary>
    public class ContainerWindowVM
    {
        public ContainerWindowVM(IToastActionHandler toastActionHandler)
        {
            ToastActionHandler = toastActionHandler;
        }

        public IToastActionHandler ToastActionHandler { get; }

        public ObservableCollection<TaskVM> Tasks { get; } = new ObservableCollection<TaskVM>();

        /// <summary>
        /// Sending tasks whose preparation toast the user closed: they show no more progress.
        /// </summary>
        public ConcurrentDictionary<int, int> SilentTasks { get; } = new ConcurrentDictionary<int, int>();

        public TaskVM FindTask(int taskId, string devId)
        {
            return taskId != 0 ? Tasks.FirstOrDefault(t => t.TaskId == taskId) : Tasks.FirstOrDefault(t => t.TaskId == 0 && t.DeviceId == devId);
        }

        public void RemoveTask(int taskId)
        {
            Tasks.Remove(FindTask(taskId, null));
        }

        public void RemoveTask(string devId)
        {
            Tasks.Remove(FindTask(0, devId));
        }

        /// <summary>
        /// The toast keeps only its message and the close button.
        /// </summary>
        public void ShowTaskFinished(TaskVM task)
        {
            task.Type = DTToastTemplateType.Info;
        }

        /// <summary>
        /// A result toast turns into the list of its files.
        /// </summary>
        public void ShowLog(TaskVM task)
        {
            task.Type = task.Type == DTToastTemplateType.SendTaskResult ? DTToastTemplateType.SendTaskLog : DTToastTemplateType.ReceiveTaskLog;
        }
    }
}
