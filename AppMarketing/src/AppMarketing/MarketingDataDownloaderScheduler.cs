 /*
  * Registers the app's resource-intensive scheduled task under the name "AppMarketing". Any task
  * with that name is removed first, so every call ends with a freshly added task.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace AppMarketing
{
    public class MarketingDataDownloaderScheduler
    {
        public static void RegisterBackgroundAgent()
        {
            // Find returns null when no action has that name; the as-cast also yields null for an
            // action of another type.
            var agent = Microsoft.Phone.Scheduler.ScheduledActionService.Find("AppMarketing") as Microsoft.Phone.Scheduler.ResourceIntensiveTask;
            if (agent != null)
            {
                try
                {
                    // An existing task is removed before a new one is added; a failed removal is
                    // ignored and the Add below still runs.
                    Microsoft.Phone.Scheduler.ScheduledActionService.Remove("AppMarketing");
                }
                catch (Exception)
                {
                }
            }
            agent = new Microsoft.Phone.Scheduler.ResourceIntensiveTask("AppMarketing");
            agent.Description = "This demonstrates a resource intensive task.";

            // An InvalidOperationException from Add is caught and not rethrown, so the method
            // returns normally when the system refuses the task.
            try
            {
                Microsoft.Phone.Scheduler.ScheduledActionService.Add(agent);
            }
            catch (InvalidOperationException exception)
            {
                if (exception.Message.Contains("BNS Error: The action is disabled"))
                {
                }
            }
        }
    }
}
