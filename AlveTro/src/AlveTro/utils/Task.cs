/*
 * Holds one scheduled job: a schedule kind, a name and description, and a program with its
 * arguments. It is filled either through the full constructor or through the empty one and the
 * setters.
 */
using System.Threading.Tasks;

namespace AlveTro.utils
{
    /// <summary>
    /// Inside AlveTro.utils the name Task refers to this class, not to System.Threading.Tasks.Task
    /// imported above.
    /// </summary>
    public class Task
    {
        public enum TASK_TYPE { Daily,EveryMinute, None };
               
        public TASK_TYPE TaskType { get; set; }
        public string TaskName { get; set; }
        public string TaskDescription { get; set; }
        public string ExecString { get; set; }
        public string Arguments { get; set; }

        public Task(TASK_TYPE taskType, string TaskName, string TaskDescription, string ExecString, string Arguments)
        {
            this.TaskType = taskType;
            this.TaskName = TaskName;
            this.TaskDescription = TaskDescription;
            this.ExecString = ExecString;
            this.Arguments = Arguments;
        }
        public Task()
        {

        }

        
    }
}
