/*
 * Reports progress through one static event, so any code can publish status without holding a
 * reference to a listener. SetStatus builds the arguments and raises the event only when a handler
 * is attached.
 */
using System;

namespace Fenteto.GeneratorStudio.Library.Events
{
    public static class GlobalEvents
    {
        public static event EventHandler<StatusEventArgs> StatusEvent;

        public static void SetStatus(object sender, int currentTask, int totalTasks, string message)
        {
            if (StatusEvent != null)
            {
                var e = new StatusEventArgs
                {
                    CurrentTask = currentTask,
                    TotalTasks = totalTasks,
                    Message = message
                };

                StatusEvent(sender, e);
            }
        }
    }
}
