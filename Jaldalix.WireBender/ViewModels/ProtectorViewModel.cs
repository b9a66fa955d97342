/*
 * Backs the activation dialog: the user types a key into the validator shared with the main
 * window, and ActivateApplication checks it and reports the result in Message. A key that is valid
 * and bound to this machine is saved to application settings, IsActivated becomes true and the
 * dialog closes; the caller reads IsActivated once the modal dialog returns. Info gathers the
 * product name, version and machine code so the user can copy them.
 */
using System;
using System.Reflection;
using System.Windows;
using Caliburn.Micro;
using Jaldalix.WireBender.Properties;
using SKGL;

namespace Jaldalix.WireBender.ViewModels
{
    internal class ProtectorViewModel : Screen
    {
        private readonly Validate _validator;
        private String _message;
        private readonly String _info;
        private Boolean _isCopied;
        private Boolean _isActivated;

        public String Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        public Int32 MachineCode
        {
            get { return _validator.MachineCode; }
        }

        public String Key
        {
            get { return _validator.Key; }
            set
            {
                // Writes straight into the shared validator, so after the dialog closes the main
                // window's validator holds the key that was typed.
                _validator.Key = value;
                NotifyOfPropertyChange(() => Key);
            }
        }

        public String Info
        {
            get { return _info; }
        }

        public Boolean InfoIsCopied
        {
            get { return _isCopied; }
            set
            {
                _isCopied = value;
                NotifyOfPropertyChange(() => InfoIsCopied);
            }
        }

        public Boolean IsActivated
        {
            get { return _isActivated; }
            private set
            {
                _isActivated = value;
                NotifyOfPropertyChange(() => IsActivated);
            }
        }

        public ProtectorViewModel(Validate validator)
        {
            DisplayName = "Активация программы";
            _validator = validator;
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Info is built once here as three lines: name, version and hardware code.
            _info = String.Format("Production name: {0}{1}", assembly.GetName().Name, Environment.NewLine);
            _info += String.Format("Version: {0}{1}", assembly.GetName().Version, Environment.NewLine);
            _info += String.Format("Hardware code: {0}", _validator.MachineCode);
            InfoIsCopied = false;
            IsActivated = false;
        }

        public void ActivateApplication()
        {
            if (_validator.IsValid)
            {
                if (_validator.IsOnRightMachine)
                {
                    Message = "Valid";
                    // Saving the key lets the license check at the next start find it in settings.
                    Settings.Default.LicenseKey = Key;
                    Settings.Default.Save();
                    IsActivated = true;
                    TryClose();
                }
                else
                {
                    Message = "Invalid: Key for another machine";
                }
            }
            else
            {
                Message = "Invalid: Wrong key";
            }
        }

        public void Copy()
        {
            // Clipboard.SetText needs an STA thread, such as the WPF UI thread that runs view
            // actions.
            Clipboard.SetText(Info);
            InfoIsCopied = true;
        }

        public void Cancel()
        {
            TryClose();
        }
    }
}
