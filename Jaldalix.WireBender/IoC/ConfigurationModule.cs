/*
 * Ninject bindings for the app: Caliburn.Micro services, dialog and notification providers preset
 * with a file filter and title, the device settings manager with its directory names, and the
 * motor, command and port components. Bindings marked InSingletonScope share one instance for the
 * whole app.
 */
using Caliburn.Micro;
using Ninject.Modules;
using OsmStepMotorController;
using Jaldalix.OxDialogsProvider;
using Jaldalix.SelbeNia;
using Jaldalix.OxLogger;
using Jaldalix.OxSettingsManager;
using Jaldalix.StepMotors;
using Jaldalix.WireBender.Models;
using Jaldalix.WireBender.ViewModels;

namespace Jaldalix.WireBender.IoC
{
    internal class ConfigurationModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IWindowManager>().To<WindowManager>().InSingletonScope();
            Bind<IEventAggregator>().To<EventAggregator>().InSingletonScope();

            // WithConstructorArgument matches by parameter name, so renaming that constructor
            // parameter breaks this binding.
            Bind<IFileDialogProvider>().To<FileDialogProvider>().WithConstructorArgument("filter",
                                                                                         "WireBender's files (*.wb)|*.wb");
            Bind<IUserNotificationsProvider>().To<UserNotificationsProvider>().WithConstructorArgument("title",
                                                                                                        "WireBender");
         
            Bind<StepMotorSettingsViewModel>().ToSelf();
            Bind<SettingsManager<DeviceSettings>>().ToSelf().InSingletonScope()
                .WithConstructorArgument("baseDirectoryName", "DevicesConfiguration")
                .WithConstructorArgument("userDirectoryName", "WireBenderDevicesConfiguration");

            Bind<StepMotorRepository>().ToSelf().InSingletonScope();
            Bind<CommandFactory>().ToSelf().InSingletonScope();
            // Preprocessor and ProgramParser are transient, so each resolution builds a new one.
            Bind<Preprocessor>().ToSelf();
            Bind<ProgramParser>().ToSelf();
            // The serial port name is fixed to COM1 here.
            Bind<ModbusCommands>().ToSelf().InSingletonScope()
                .WithConstructorArgument("portName", "COM1");
        }
    }
}
