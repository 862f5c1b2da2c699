/*
 * Carries one progress report: the current task number, the total task count and a message.
 */
using System;

namespace Fenteto.GeneratorStudio.Library.Events
{
    public class StatusEventArgs : EventArgs
    {
        public int TotalTasks { get; set; }
        public int CurrentTask { get; set; }
        public string Message { get; set; }

    }
}
