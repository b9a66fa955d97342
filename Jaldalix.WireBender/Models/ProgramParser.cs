/*
 * Converts program text into a command list: the preprocessor runs first, then each non-empty line
 * is offered to the command parsers until one returns a command. Parsing is all or nothing,
 * because the first syntax or connection error is logged with its line number and rethrown.
 */
using System;
using System.Collections.Generic;
using Jaldalix.OxLogger;
using Jaldalix.WireBender.Exceptions;
using Jaldalix.WireBender.Models.CommandParsers;
using Jaldalix.WireBender.Models.Commands;

namespace Jaldalix.WireBender.Models
{
  public class ProgramParser
  {
    private readonly List<CommandParser> _commandParsers;
    private readonly Preprocessor _preprocessor;

    public ProgramParser(CommandFactory commandFactory, Preprocessor preprocessor)
    {
      _preprocessor = preprocessor;
      _commandParsers = new List<CommandParser>()
                        {
                          new MoveCommandParser(commandFactory),
                          new PauseCommandParser(commandFactory)
                        };
    }

    public List<ICommand> ParseCode(string codeText)
    {
      try
      {
        // Preprocessor errors are only logged. The text is passed by ref, so parsing goes on with
        // whatever the steps before the failure produced.
        _preprocessor.Run(ref codeText);
      }
      catch (Exception)
      {
        Log.Write("Ошибка препроцессора! Проверьте опеределяния переменных");
      }

      var commandList = new List<ICommand>();
      // Empty entries are dropped, so a line that held only a comment disappears and error line
      // numbers count the remaining lines. A define line is left as a single space and produces no
      // command.
      var codeLines = codeText.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
      for (var i = 0; i < codeLines.Length; i++)
      {
        var codeLine = codeLines[i];
        try
        {
          var command = ParseLine(codeLine);
          if (command != null)
          {
            commandList.Add(command);
          }
        }
        catch (SyntaxException ex)
        {
          Log.Write(string.Format("Ошибка в строке {0}: {1}", i + 1, ex.Message));
          throw;
        }
        catch (ConnectionException ex)
        {
          Log.Write(string.Format("Ошибка в строке {0}: двигатель [{1}] не подключен", i + 1, ex.DeviceId));
          throw;
        }
      }

      Log.Write(string.Format("Обработано {0} срок", commandList.Count));
      return commandList;
    }

    private ICommand ParseLine(string codeLine)
    {
      ICommand command = null;
      foreach (var commandParser in _commandParsers)
      {
        // Each parser gets the line by ref and removes the part it recognizes. Only the first
        // command found is kept, and any leftover text that is not whitespace makes the line a
        // syntax error.
        command = commandParser.Parse(ref codeLine);
        if (command != null)
        {
          break;
        }
      }
      if (!string.IsNullOrWhiteSpace(codeLine))
      {
        throw new SyntaxException("Нераспознанные символы", codeLine);
      }
      return command;
    }
  }
}
