/*
 * Drives the main window of a step-motor program editor: it holds the program text, parses it into
 * commands, runs them through the program controller on motors found over a serial port, and shows
 * everything the logger writes. Connection state lives in CanDisconnect, and the Can* properties
 * are derived from it and from the controller's run and pause flags, so each change to those must
 * be followed by change notices for the dependent members. Start expects an open connection. It
 * stops the motors, re-enables their current, re-parses the code, and runs the commands only when
 * parsing succeeded and the demo limit allows it. A license check at construction decides whether
 * programs longer than AvailableCommand commands may run, and the activation dialog can lift that
 * limit later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jaldalix.OxDialogsProvider;
using Jaldalix.SelbeNia;
using Jaldalix.OxLogger;
using Jaldalix.WireBender.Models;
using Jaldalix.WireBender.Models.Commands;
using OsmControl;
using IWindowManager = Caliburn.Micro.IWindowManager;
using Log = Jaldalix.OxLogger.Log;
using System.Reflection;
using System.IO;
using SKGL;

namespace Jaldalix.WireBender.ViewModels
{
    public sealed class MainViewModel : Screen
    {
        private readonly string _applicationName = "WireBender";
        private readonly string _applicationVersion;
        private readonly IFileDialogProvider _fileDialogProvider;
        private readonly ProgramController _programController;
        private readonly ProgramParser _programParser;
        private readonly Jaldalix.SelbeNia.IProgress<int> _progressNotifier;
        private readonly SerialPortControl _serialPortControl;
        private readonly StepMotorRepository _stepMotorRepository;
        private readonly StepMotorSettingsViewModel _stepMotorSettingsViewModel;
        private readonly IUserNotificationsProvider _userNotificationsProvider;
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Set by every CodeText assignment and cleared only after a project file is read or
        /// written, so it tells CanClose whether unsaved edits exist.
        /// </summary>
        private Boolean _codeIsChanged;
        /// <summary>
        /// Starts from CheckLicense and can only turn true later through OpenActivationWindow;
        /// CheckDemoMode and CanOpenActivationWindow read it.
        /// </summary>
        private Boolean _isActivated;
        /// <summary>
        /// Kept after the startup check so the activation dialog edits and tests this same
        /// validator instance.
        /// </summary>
        private Validate _licenseValidator;

        private const String Password = "<license-secret-phrase>";
        /// <summary>
        /// Largest number of parsed commands a program may have while the license is not activated.
        /// </summary>
        private const Int32 AvailableCommand = 3;

        private String _codeText;
        /// <summary>
        /// Replaced by each Check with the parser's result; when parsing throws it keeps the list
        /// that Check just cleared, so it is empty.
        /// </summary>
        private List<ICommand> _commands;
        private String _logOutput;
        /// <summary>
        /// Serialises the read-modify-write of LogOutput done by the background append tasks.
        /// </summary>
        private readonly Object _logOutputSync = new Object();
        private Int32 _progress;
        private String _projectName;
        private String _selectedPort;
        /// <summary>
        /// Result of the last Check; Start runs the program only when it is true.
        /// </summary>
        private Boolean _successfullyBuilt;

        public MainViewModel(IWindowManager windowManager,
                             StepMotorSettingsViewModel stepMotorSettingsViewModel,
                             ProgramController programController,
                             ProgramParser programParser,
                             StepMotorRepository stepMotorRepository,
                             IUserNotificationsProvider userNotificationsProvider,
                             IFileDialogProvider fileDialogProvider)
        {
            _applicationVersion = GetApplicationVersion();
            _windowManager = windowManager;
            _userNotificationsProvider = userNotificationsProvider;
            _fileDialogProvider = fileDialogProvider;
            _stepMotorSettingsViewModel = stepMotorSettingsViewModel;
            _stepMotorRepository = stepMotorRepository;

            _programController = programController;
            _programParser = programParser;

            // Controller events keep CanStart, CanPause, IsPaused and CurrentCycle in step with
            // the running program.
            SubscribeToProgramControllersEvents();
            // The log sink is attached before any Log.Write below, so the startup messages reach
            // LogOutput.
            SetLogSettings();

            // ComPorts must exist before UpdatePorts fills it.
            ComPorts = new BindableCollection<String>();
            _serialPortControl = new SerialPortControl();
            // Progress reports from the controller are forwarded into the bound Progress property.
            _progressNotifier = new Jaldalix.SelbeNia.Progress<Int32>(i => Progress = i);
            _commands = new List<ICommand>();
            UpdatePorts();
            // The intro project is read relative to the working directory; LoadProjectFile resets
            // the changed flag and sets the window title.
            LoadProjectFile("Intro.wb");
            MotorControls = new BindableCollection<MotorRealTimeControlViewModel>();

            // Written through to the program controller, so it must come after _programController
            // is assigned.
            NumberOfCycles = 1;
            Log.Write("Готово");

            _isActivated = CheckLicense();
            if (!_isActivated)
            {
                Log.Write("Запущена демо-версия программы");
            }
        }

        public BindableCollection<MotorRealTimeControlViewModel> MotorControls { get; set; }

        /// <summary>
        /// Turns false once activation succeeds, so the activation command is offered only in demo
        /// mode.
        /// </summary>
        public Boolean CanOpenActivationWindow
        {
            get { return !_isActivated; }
        }

        public String SelectedComPort
        {
            get { return _selectedPort; }
            set
            {
                _selectedPort = value;
                NotifyOfPropertyChange(() => SelectedComPort);
            }
        }

        public BindableCollection<String> ComPorts { get; set; }

        /// <summary>
        /// Port choice, port refresh and Connect are all locked while a connection is open.
        /// </summary>
        public Boolean CanSelectComPort
        {
            get { return !CanDisconnect; }
        }

        public Boolean CanUpdatePorts
        {
            get { return !CanDisconnect; }
        }

        public Boolean CanConnect
        {
            get { return !CanDisconnect && SelectedComPort != null; }
        }

        /// <summary>
        /// Set true only at the end of a successful Connect and false at the start of Disconnect;
        /// it raises no change notice itself, so callers follow it with
        /// UpdateDependentOnConnectionControlsStatus.
        /// </summary>
        public Boolean CanDisconnect { get; private set; }

        public Int32 Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                NotifyOfPropertyChange(() => Progress);
            }
        }

        public String LogOutput
        {
            get { return _logOutput; }
            set
            {
                _logOutput = value;
                NotifyOfPropertyChange(() => LogOutput);
            }
        }

        /// <summary>
        /// Reads the live controller state; setting it pauses or resumes the program rather than
        /// storing a value.
        /// </summary>
        public Boolean IsPaused
        {
            get { return _programController.ProgramIsPaused; }
            set
            {
                if (value)
                {
                    Pause();
                }
                else
                {
                    UnPause();
                }
                NotifyOfPropertyChange(() => IsPaused);
            }
        }

        /// <summary>
        /// Example: connected with a program neither running nor paused gives true; a paused
        /// program keeps Start off until the controller clears its paused flag.
        /// </summary>
        public Boolean CanStart
        {
            get { return CanDisconnect && !_programController.ProgramIsRun && !_programController.ProgramIsPaused; }
        }

        public Boolean CanCheck
        {
            get { return CanDisconnect; }
        }

        public Boolean CanStop
        {
            get { return CanDisconnect; }
        }

        public Boolean CanPause
        {
            get { return CanDisconnect && _programController.ProgramIsRun; }
        }

        public String CodeText
        {
            get { return _codeText; }
            set
            {
                _codeText = value;
                // Any assignment, including loading a file, marks the code as changed;
                // LoadProjectFile and SaveProjectFile clear the flag afterwards.
                _codeIsChanged = true;
                NotifyOfPropertyChange(() => CodeText);
            }
        }

        /// <summary>
        /// Read straight from the controller; the CurrentCycleChanged handler raises its change
        /// notice.
        /// </summary>
        public Int32 CurrentCycle
        {
            get { return _programController.CurrentCycle; }
        }

        public Int32 NumberOfCycles
        {
            get { return _programController.NumberOfCycles; }
            set
            {
                _programController.NumberOfCycles = value;
                NotifyOfPropertyChange(() => NumberOfCycles);
            }
        }

        public String ProjectName
        {
            get { return _projectName; }
            set
            {
                _projectName = value;
                NotifyOfPropertyChange(() => ProjectName);
                UpdateDisplayName();
            }
        }

        /// <summary>
        /// Opens the port and probes for controllers on a worker task. A port that fails to open
        /// ends the task early with CanDisconnect still false, and a port with no controllers is
        /// closed again through Disconnect. The continuation runs after every task that did not
        /// fault, including those early returns, so the Can* notices go out and MotorControls is
        /// rebuilt from whatever motors the repository lists.
        /// </summary>
        public void Connect()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _stepMotorRepository.Connect(SelectedComPort);
                    Log.Write("Порт открыт");
                }
                catch (Exception)
                {
                    Log.Write("Невозможно открыть порт. Возможно, порт занят другой программой");
                    return;
                }
                _stepMotorRepository.FindConnectedMotors();
                if (_stepMotorRepository.ConnectedMotors.Count == 0)
                {
                    Log.Write("Не найдено ни одного подключенного контроллера");
                    Disconnect();
                    return;
                }
                CanDisconnect = true;
            }).ContinueWith(task =>
                            {
                                UpdateDependentOnConnectionControlsStatus();
                                AddRealTimeControls();
                            }, TaskContinuationOptions.NotOnFaulted);
        }

        /// <summary>
        /// Shows the activation dialog modally with the shared validator; only a successful
        /// activation changes _isActivated, so closing the dialog any other way leaves demo mode
        /// on.
        /// </summary>
        public void OpenActivationWindow()
        {
            var vm = new ProtectorViewModel(_licenseValidator);
            _windowManager.ShowDialog(vm);
            if (vm.IsActivated)
            {
                _isActivated = vm.IsActivated;
                NotifyOfPropertyChange(() => CanOpenActivationWindow);
                Log.Write("Программа активирована");
            }
        }

        /// <summary>
        /// Clears CanDisconnect first, so it is false even when closing the port throws, though the
        /// change notices are sent only after a successful close.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                CanDisconnect = false;
                _stepMotorRepository.Disconnect();
                UpdateDependentOnConnectionControlsStatus();
                Log.Write("Порт закрыт");
            }
            catch (Exception)
            {
                Log.Write("Невозможно закрыть порт");
            }
        }

        /// <summary>
        /// When no port is found the list and selection are left as they were; otherwise the first
        /// port found becomes the selection.
        /// </summary>
        public void UpdatePorts()
        {
            List<String> foundComPorts = _serialPortControl.FindCom();
            if (foundComPorts.Count == 0)
            {
                Log.Write("Не найдено ни одного порта. Возможно, не установлен драйвер");
                return;
            }
            ComPorts.Clear();
            ComPorts.AddRange(foundComPorts);
            SelectedComPort = foundComPorts.FirstOrDefault();
            NotifyOfPropertyChange(() => CanConnect);
        }

        /// <summary>
        /// Parses the current code into _commands and records in _successfullyBuilt whether that
        /// worked; a parse exception is logged and does not propagate.
        /// </summary>
        public void Check()
        {
            ClearLogOutput();
            _commands.Clear();
            Log.Write("Проверка...");

            try
            {

                _commands = _programParser.ParseCode(CodeText);
                _successfullyBuilt = true;
                Log.Write("Построение успешно");
            }
            catch (Exception)
            {
                Log.Write("Построение программы невозможно");
                _successfullyBuilt = false;
            }
        }

        /// <summary>
        /// Motors are stopped and their current enabled before the code is re-checked, and the
        /// program starts only after a successful build and a passed demo-mode check.
        /// </summary>
        public void Start()
        {
            ClearLogOutput();
            StopAllMotors();
            EnableAllMotors();
            Check();


            if (_successfullyBuilt && CheckDemoMode())
            {
                _programController.StartProgram(_commands, _progressNotifier);
            }
        }

        /// <summary>
        /// Each pause change is followed by notices for CanPause and IsPaused, which both read the
        /// controller.
        /// </summary>
        public void Pause()
        {
            _programController.PauseProgram();
            UpdatePauseButtonStatus();
        }

        public void UnPause()
        {
            _programController.UnPauseProgram();
            UpdatePauseButtonStatus();
        }

        /// <summary>
        /// Motors are stopped directly before the controller is told to stop the program.
        /// </summary>
        public void Stop()
        {
            StopAllMotors();
            _programController.StopProgram();
            Log.Write("Стоп");
            UpdatePauseButtonStatus();
        }

        /// <summary>
        /// A null path from the save dialog means the user cancelled, and nothing is written.
        /// </summary>
        public void SaveProject()
        {
            String file = _fileDialogProvider.SetFile();
            if (file == null)
            {
                return;
            }
            SaveProjectFile(file);
        }

        /// <summary>
        /// A null path means the open dialog was cancelled, and the current code is kept.
        /// </summary>
        public void LoadProject()
        {
            String file = _fileDialogProvider.GetFile();
            if (file == null)
            {
                return;
            }
            LoadProjectFile(file);
        }

        /// <summary>
        /// The same settings view model instance is shown each time, so its state persists between
        /// openings.
        /// </summary>
        public void OpenStepMotorSettings()
        {
            _windowManager.ShowWindow(_stepMotorSettingsViewModel);
        }

        /// <summary>
        /// When there are unsaved changes, Yes saves and then closes, No closes without saving, and
        /// a null answer (Cancel) or a cancelled save keeps the window open.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            Boolean result = true;
            if (_codeIsChanged)
            {
                Boolean? answer = _userNotificationsProvider.AskUserWithCancel("Код программы был изменен. Сохранить изменения?");
                if (answer != null)
                {
                    Boolean answerValue = answer.GetValueOrDefault();

                    // A true answer equals result, so Yes saves; SaveProject leaves _codeIsChanged
                    // set when its dialog is cancelled, and callback(!_codeIsChanged) then keeps
                    // the window open.
                    if (answerValue == result)
                    {
                        SaveProject();
                        callback(!_codeIsChanged);
                    }
                    else
                    {
                        callback(true);
                    }
                }
                else
                {
                    callback(false);
                }
            }
            else
            {
                callback(result);
            }
        }

        private void SubscribeToProgramControllersEvents()
        {
            _programController.ProgramIsStarted += (sender, args) =>
                                                   {
                                                       NotifyOfPropertyChange(() => CanStart);
                                                       UpdatePauseButtonStatus();
                                                   };
            // After a run ends, each manual control resends its stored speed, so every motor again
            // runs at the speed its control shows.
            _programController.ProgramIsComplete += (sender, args) =>
                                                    {
                                                        UpdateRealTimeControlSpeedSettings();
                                                        NotifyOfPropertyChange(() => CanStart);
                                                        UpdatePauseButtonStatus();
                                                    };
            _programController.CurrentCycleChanged += (sender, args) =>
                                                      {
                                                          // The log is cleared whenever the new cycle number
                                                          // is a multiple of three, e.g. at cycles 3, 6 and 9,
                                                          // which bounds how much text LogOutput collects
                                                          // during long runs.
                                                          if (CurrentCycle%3 == 0)
                                                          {
                                                              ClearLogOutput();
                                                          }
                                                          NotifyOfPropertyChange(() => CurrentCycle);
                                                      };
        }

        private void SetLogSettings()
        {
            // Every message written to the static logger, from any class, is appended to LogOutput
            // through AddToLog.
            Jaldalix.OxLogger.Log.MessageAdded += (message, messageType) => AddToLog(message);
            Jaldalix.OxLogger.Log.DateMarked = false;
            Jaldalix.OxLogger.Log.ClassNameMarked = false;
            Jaldalix.OxLogger.Log.TypeMarked = false;
            Jaldalix.OxLogger.Log.PaddingEnabled = false;
        }

        private void UpdatePauseButtonStatus()
        {
            NotifyOfPropertyChange(() => CanPause);
            NotifyOfPropertyChange(() => IsPaused);
        }

        /// <summary>
        /// CodeText's setter sets the changed flag, so it is cleared after the assignment;
        /// ProjectName is the file name without its extension, e.g. Intro.wb gives Intro, which
        /// also updates DisplayName.
        /// </summary>
        private void LoadProjectFile(String projectFile)
        {
            CodeText = File.ReadAllText(projectFile);
            _codeIsChanged = false;
            ProjectName = Path.GetFileNameWithoutExtension(projectFile);
        }

        /// <summary>
        /// File errors propagate to the caller; the flag and the name change only after a
        /// successful write.
        /// </summary>
        private void SaveProjectFile(String projectFile)
        {
            File.WriteAllText(projectFile, CodeText);
            _codeIsChanged = false;
            ProjectName = Path.GetFileNameWithoutExtension(projectFile);
        }

        private void UpdateRealTimeControlSpeedSettings()
        {
            Log.Write("Восстановление параметров скорости для ручного управления...");
            foreach (MotorRealTimeControlViewModel item in MotorControls)
            {
                item.UpdateSpeedSettings();
            }
        }

        private void StopAllMotors()
        {
            foreach (StepMotor stepMotor in _stepMotorRepository.ConnectedMotors)
            {
                stepMotor.Stop();
            }
        }

        /// <summary>
        /// Each assignment goes through the control's property, which sends the enable command to
        /// its motor.
        /// </summary>
        private void EnableAllMotors()
        {
            foreach (var motorControl in MotorControls)
            {
                motorControl.CurrentIsEnabled = true;
            }
        }

        /// <summary>
        /// Rebuilds one manual control per connected motor; each new control sends its motor's
        /// default speed.
        /// </summary>
        private void AddRealTimeControls()
        {
            MotorControls.Clear();
            foreach (StepMotor motor in _stepMotorRepository.ConnectedMotors)
            {
                MotorControls.Add(new MotorRealTimeControlViewModel(motor));
            }
        }

        private void AddToLog(String message)
        {
            // Appends on a background task, one task at a time. Any exception while appending
            // replaces the whole log with a single notice.
            Task.Factory.StartNew(() =>
                                  {
                                      // The lock keeps two tasks from reading the same old
                                      // LogOutput and losing one of the messages.
                                      lock (_logOutputSync)
                                      {
                                          try
                                          {
                                              // Each message is preceded by a line break, so the
                                              // text starts with an empty line.
                                              LogOutput = LogOutput + Environment.NewLine + message;
                                          }
                                          catch (Exception)
                                          {
                                              LogOutput = String.Empty;
                                              LogOutput = LogOutput + Environment.NewLine + "Лог переполнился и был очищен";
                                          }
                                      }
                                  }, TaskCreationOptions.PreferFairness);
        }

        private void ClearLogOutput()
        {
            LogOutput = String.Empty;
        }

        /// <summary>
        /// Sends notices for every Can* property that depends on CanDisconnect or the controller
        /// flags.
        /// </summary>
        private void UpdateDependentOnConnectionControlsStatus()
        {
            NotifyOfPropertyChange(() => CanConnect);
            NotifyOfPropertyChange(() => CanUpdatePorts);
            NotifyOfPropertyChange(() => CanDisconnect);
            NotifyOfPropertyChange(() => CanSelectComPort);
            NotifyOfPropertyChange(() => CanStart);
            NotifyOfPropertyChange(() => CanStop);
            NotifyOfPropertyChange(() => CanCheck);
            NotifyOfPropertyChange(() => CanPause);
        }

        private static String GetApplicationVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Builds the validator from the secret phrase and the key saved in application settings;
        /// activation requires the key to be both valid and bound to this machine.
        /// </summary>
        private Boolean CheckLicense()
        {
            _licenseValidator = new Validate
                                {
                                    secretPhase = Password,
                                    Key = Properties.Settings.Default.LicenseKey,
                                };
            if (_licenseValidator.IsValid && _licenseValidator.IsOnRightMachine)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when activated or when the program has at most AvailableCommand commands.
        /// Example: 4 commands in demo mode asks the user; declining returns false, and accepting
        /// returns true only if the dialog activated the program. With 3 commands it returns true
        /// without asking.
        /// </summary>
        private Boolean CheckDemoMode()
        {
            if (!_isActivated && _commands.Count > AvailableCommand)
            {
                if (_userNotificationsProvider.AskUser(String.Format("Демо-версия не позволяет запускать программы, состоящие более чем из {0} команд. Активировать программу?", AvailableCommand)))
                {
                    OpenActivationWindow();
                }
                return _isActivated;
            }
            return true;
        }

        private void UpdateDisplayName()
        {
            DisplayName = String.Format("{0} v.{1} - {2}", _applicationName, _applicationVersion, ProjectName);
        }
    }
}
