// Stand-in for Silverlight's dispatcher (System.Windows.Threading): the phone's one UI thread. Queued
// work and due timers run when the console phone is idle, after each action.
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher Main = new Dispatcher();

        private readonly Queue<Action> queue = new Queue<Action>();

        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        public void BeginInvoke(Action a)
        {
            queue.Enqueue(a);
        }

        /// <summary>
        /// The next queued work, or else the tick of a timer that is due; null when there is none.
        /// </summary>
        internal Action Next()
        {
            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            var timer = Timers.FirstOrDefault(t => t.Due <= DateTime.UtcNow);
            if (timer == null)
            {
                return null;
            }
            timer.Due = DateTime.UtcNow + timer.Interval;
            return timer.RaiseTick;
        }

        internal void Clear()
        {
            queue.Clear();
            Timers.Clear();
        }
    }

    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        internal DateTime Due { get; set; }

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            if (!Dispatcher.Main.Timers.Contains(this))
            {
                Dispatcher.Main.Timers.Add(this);
            }
        }

        public void Stop()
        {
            Dispatcher.Main.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            if (Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
        }
    }
}
