/*
 * Runs several commands together and reports completion after a fixed time instead of waiting for
 * them. Prepare and Run pass through to each added command in order. Run then starts a one-shot
 * timer, and when it elapses CommandIsDone is raised with this object as the sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Jaldalix.WireBender.Models.Commands
{
    internal class MultiCommand : ICommand
	{
        private readonly List<ICommand> _commands;
        private readonly Timer _timer;
        private const int PauseBetweenCommand = 0;

        public event EventHandler CommandIsDone;

        public MultiCommand(double time)
        {
			_commands= new List<ICommand>();
            // The interval is in milliseconds, so time 2.5 gives 2500 ms; with AutoReset false the
            // timer fires once per Start.
            _timer = new Timer(time * 1000 + PauseBetweenCommand)
                     {
                            AutoReset = false
                     };

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so listeners do not run
            // on the caller's thread.
            _timer.Elapsed += (sender, args) => OnCommandIsDone(EventArgs.Empty);
        }

        public void AddCommand(ICommand command)
        {
            _commands.Add(command);
        }

        public void Prepare()
        {
            foreach (var command in _commands)
            {
                command.Prepare();
            }
        }

        public void Run()
        {
            foreach (var command in _commands)
            {
                command.Run();
            }
            _timer.Start();
        }

        public override string ToString()
        {
            return string.Format("Синхронное движение {0} двигателей", _commands.Count);
        }

        public void OnCommandIsDone(EventArgs e)
        {
            EventHandler handler = CommandIsDone;
            if (handler != null)
                handler(this, e);
        }
    }
}
