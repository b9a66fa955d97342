/*
 * Runs a parsed command list for a set number of cycles, one command at a time. StartProgram hands
 * the first cycle to a thread-pool task. After that, each step is driven by a command's
 * CommandIsDone event, which leads through CommandComplete to the next command, the next cycle or
 * CompleteProgram, so the run continues on whatever thread raises that event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Jaldalix.SelbeNia;
using Jaldalix.OxLogger;
using Jaldalix.WireBender.Models.Commands;

namespace Jaldalix.WireBender.Models
{
  public class ProgramController
  {
    private Jaldalix.SelbeNia.IProgress<int> _progress;
    private int _commandIndex;
    private int _commandLastIndex;
    private List<ICommand> _commands;
    private int _cycleIndex;
    private bool _programIsRun;

    public event EventHandler ProgramIsStarted;
    public event EventHandler ProgramIsComplete;
    public event EventHandler CurrentCycleChanged;

    /// <summary>
    /// Read only when a program starts, so changing it during a run has no effect. Values below 1
    /// still run one cycle, because cycle 1 starts before the count is compared.
    /// </summary>
    public int NumberOfCycles { get; set; }
    private int _cycleLastIndex;
    private readonly Stopwatch _cycleStopwatch;
    private readonly Stopwatch _commandStopwatch;

    /// <summary>
    /// Every assignment raises an event, started for true and complete for false, even when the
    /// value is unchanged.
    /// </summary>
    public bool ProgramIsRun
    {
      get { return _programIsRun; }
      private set
      {
        _programIsRun = value;
        if (_programIsRun)
        {
          OnProgramIsStarted(EventArgs.Empty);
        }
        else
        {
          OnProgramIsComplete(EventArgs.Empty);
        }
      }
    }

    public int CurrentCycle
    {
      get { return _cycleIndex; }
      private set
      {
        _cycleIndex = value;
        OnCurrentCycleChanged(EventArgs.Empty);
      }
    }

    /// <summary>
    /// Checked only at the start of a cycle, so a pause lets the current cycle finish. RunNextCycle
    /// clears the flag, and UnPauseProgram resumes with the next cycle.
    /// </summary>
    public bool ProgramIsPaused { get; private set; }

    public ProgramController()
    {
      NumberOfCycles = 1;
      _cycleStopwatch = new Stopwatch();
      _commandStopwatch = new Stopwatch();
    }

    public void StartProgram(List<ICommand> commands, Jaldalix.SelbeNia.IProgress<int> progress)
    {
      // Assigned before the running check, so a second call during a run only swaps the progress
      // reporter. An empty list starts nothing.
      _progress = progress;

      if (ProgramIsRun || commands.Count == 0)
      {
        return;
      }

      Log.Write("**Запуск программы:");
      ProgramIsRun = true;
      CurrentCycle = 1;
      _commands = commands;
      SubscribeToEvents();
      _commandLastIndex = _commands.Count - 1;
      _cycleLastIndex = NumberOfCycles;
      Task.Factory.StartNew(RunNextCycle);
    }

    public void StopProgram()
    {
      // Clearing the pause first keeps a later start from stopping at once in RunNextCycle.
      // Stopping only detaches from the commands and resets progress; it sends nothing to the
      // motors.
      ProgramIsPaused = false;
      if (ProgramIsRun)
      {
        CompleteProgram();
      }
    }

    public void PauseProgram()
    {
      ProgramIsPaused = true;
    }

    public void UnPauseProgram()
    {
      RunNextCycle();
    }

    private void SubscribeToEvents()
    {
      // Removing before adding leaves one handler per command instance, even if an earlier run
      // left one or the same instance appears twice in the list.
      foreach (var command in _commands)
      {
        command.CommandIsDone -= ProgramControllerCommandIsDone;
        command.CommandIsDone += ProgramControllerCommandIsDone;
      }
    }

    private void UnsubscribeToEvents()
    {
      foreach (var command in _commands)
      {
        command.CommandIsDone -= ProgramControllerCommandIsDone;
      }
    }

    private void RunNextCycle()
    {
      if (!ProgramIsRun)
      {
        return;
      }

      if (ProgramIsPaused)
      {
        Log.Write("Пауза");
        ProgramIsPaused = false;
        return;
      }

      // CompleteCycle advances _cycleIndex without using the property setter, so the change event
      // for a new cycle is raised here.
      OnCurrentCycleChanged(EventArgs.Empty);

      _cycleStopwatch.Restart();
      _commandIndex = 0;
      Log.Write(string.Format("*Запуск цикла #{0}", _cycleIndex));

      RunNextCommand();
    }

    private void RunNextCommand()
    {
      if (!ProgramIsRun)
      {
        return;
      }

      _commandStopwatch.Restart();
      // Progress is the share of commands started, in whole percent: with three commands it
      // reports 33, 66 and then 100.
      _progress.Report(100 * (_commandIndex + 1) / _commands.Count);
      var command = _commands[_commandIndex];
      Log.Write(string.Format("Команда #{0}: {1}", _commandIndex + 1, command));
      // Prepare sends the settings and subscribes to the motor before Run starts the motion. A
      // command that fails ends the program.
      try
      {
        command.Prepare();
        command.Run();
      }
      catch (Exception)
      {
        Log.Write(string.Format("Ошибка выполнения команды #{0}", _commandIndex + 1));
        CompleteProgram();
      }
    }

    private void CommandComplete()
    {
      _commandIndex++;
      if (_commandIndex > _commandLastIndex)
      {
        CompleteCycle();
        return;
      }
      RunNextCommand();
    }

    private void CompleteCycle()
    {
      _cycleStopwatch.Stop();
      Log.Write(string.Format("*Цикл #{0} завершен за {1} с",
                              _cycleIndex,
                              _cycleStopwatch.Elapsed.TotalSeconds));

      _cycleIndex++;

      if (_cycleIndex > _cycleLastIndex)
      {
        CompleteProgram();
        return;
      }

      RunNextCycle();
    }

    private void CompleteProgram()
    {
      UnsubscribeToEvents();
      ProgramIsRun = false;
      _progress.Report(0);
      Log.Write("**Программа завершена");
    }

    private void ProgramControllerCommandIsDone(object sender, EventArgs e)
    {
      CommandComplete();
    }

    private void OnProgramIsStarted(EventArgs e)
    {
      EventHandler handler = ProgramIsStarted;
      if (handler != null) handler(this, e);
    }

    private void OnProgramIsComplete(EventArgs e)
    {
      EventHandler handler = ProgramIsComplete;
      if (handler != null) handler(this, e);
    }

    private void OnCurrentCycleChanged(EventArgs e)
    {
      EventHandler handler = CurrentCycleChanged;
      if (handler != null) handler(this, e);
    }
  }
}
