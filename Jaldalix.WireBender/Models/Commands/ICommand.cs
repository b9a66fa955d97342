/*
 * Program steps that are prepared, run, and report completion through an event.
 */
using System;

namespace Jaldalix.WireBender.Models.Commands
{
    public interface ICommand
    {
        void Prepare();
        void Run();

        event EventHandler CommandIsDone;
    }
}
