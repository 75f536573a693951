using Microsoft.Win32.TaskScheduler;
using System;

namespace AlveTro.utils
{
  public class TaskSchedgulerUtils
  {
    /// <summary>
    /// The second argument makes a missing task throw, so deleting a task that does not exist
    /// returns false.
    /// </summary>
    public static bool DeleteTask(Task task)
    {
      try
      {
        // Get the service on the local machine
        using (TaskService ts = new TaskService())
        {
          ts.RootFolder.DeleteTask(task.TaskName, true);
        }

        return true;
      }
      catch
      {
        return false;
      }
    }

    public static bool CreateDailyTask(Task task, short Interval, string start_hour)
    {
      try
      {
        using (TaskService ts = new TaskService())
        {
          // Create a new task definition and assign properties
          TaskDefinition td = ts.NewTask();

          td.RegistrationInfo.Description = task.TaskDescription;

          // Registering with highest run level can fail without elevation. Any failure returns
          // false.
          td.Principal.RunLevel = TaskRunLevel.Highest;

          // Today's date is formatted year-first, which every culture parses, followed by
          // start_hour, e.g. "08:30" gives today at 08:30.
          DailyTrigger dt = new DailyTrigger(1) { DaysInterval = Interval, StartBoundary = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd " + start_hour)) };
          td.Triggers.Add(dt);
          td.Actions.Add(new ExecAction(task.ExecString, task.Arguments, null));
          // A task already registered under this name is updated rather than duplicated.
          ts.RootFolder.RegisterTaskDefinition(task.TaskName, td);
        }
        return true;
      }
      catch
      {
        return false;
      }
    }

    public static bool CreateEveryMinuteTask(Task task, short Interval)
    {
      try
      {
        // Get the service on the local machine
        using (TaskService ts = new TaskService())
        {
          // Create a new task definition and assign properties
          TaskDefinition td = ts.NewTask();

          td.RegistrationInfo.Description = task.TaskDescription;

          // highest privileges
          td.Principal.RunLevel = TaskRunLevel.Highest;

          // Create a new trigger
          TimeTrigger dt = new TimeTrigger()
          {
            Repetition = { Interval = TimeSpan.FromMinutes(Interval) },
            StartBoundary = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 07:00"))
          };
          // The trigger starts today at 07:00 and repeats every Interval minutes.
          td.Triggers.Add(dt);
          td.Actions.Add(new ExecAction(task.ExecString, task.Arguments, null));

          ts.RootFolder.RegisterTaskDefinition(task.TaskName, td);
        }

        return true;
      }
      catch
      {
        return false;
      }
    }
  }
}
