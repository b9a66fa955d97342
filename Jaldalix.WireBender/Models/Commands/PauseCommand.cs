/*
 * Waits a given number of seconds and then signals completion; Prepare does nothing, and Run
 * starts a one-shot timer.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Jaldalix.WireBender.Models.Commands
{
    internal class PauseCommand : ICommand
    {
        private readonly int _time;
        private readonly Timer _timer;

        public event EventHandler CommandIsDone;

        public PauseCommand(int time)
        {
            _time = time;

            // Seconds are turned into milliseconds, so time 5 gives 5000 ms; the timer constructor
            // rejects a zero or negative interval.
            _timer = new Timer(time*1000)
                     {
                            AutoReset = false
                     };

            // The ElapsedEventArgs are passed on, and the event arrives on a thread-pool thread.
            _timer.Elapsed += (sender, args) => OnCommandIsDone(args);
        }

        public void Prepare()
        {
        }

        public void Run()
        {
            _timer.Start();
        }

        public override string ToString()
        {
            return string.Format("Пауза {0} с", _time);
        }

        void OnCommandIsDone(EventArgs e)
        {
            EventHandler handler = CommandIsDone;
            if (handler != null)
                handler(this, e);
        }
    }
}
