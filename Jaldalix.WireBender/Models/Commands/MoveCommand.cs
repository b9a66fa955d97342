/*
 * Base for single-motor moves. It relays the motor's CommandIsDone to its own listeners and then
 * detaches, so a later motor completion is not reported for this command.
 */
using System;

namespace Jaldalix.WireBender.Models.Commands
{
    public abstract class MoveCommand : ICommand
    {
        protected StepMotor Motor;
        protected int Steps;
        protected ushort Acceleration = 0;
        protected ushort Frequency = 0;

        public abstract void Prepare();
        public abstract void Run();

        public event EventHandler CommandIsDone;

        protected virtual void CommandIsDoneEventHandler(object sender, EventArgs e)
        {
            // The event is raised before detaching, with the motor passed on as the sender.
            OnCommandIsDone(sender, e);
            Unsubscribe();
        }

        protected virtual void Subscribe()
        {
            Motor.CommandIsDone += CommandIsDoneEventHandler;
        }

        protected virtual void Unsubscribe()
        {
            Motor.CommandIsDone -= CommandIsDoneEventHandler;
        }

        protected void OnCommandIsDone(object sender, EventArgs e)
        {
            // Copying to a local keeps a handler removed between the null check and the call from
            // causing a null invocation.
            var handlers = CommandIsDone;
            if (handlers != null) handlers(sender, e);
        }
    }
}
