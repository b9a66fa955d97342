/*
 * Wraps one step motor for manual control: each command from the view is sent to the motor and
 * logged, and most run through ModbusExceptionCatch, which turns a failing motor call into a log
 * line instead of an exception. Speed holds the last requested frequency so UpdateSpeedSettings
 * can resend it. StepCounter shows the position read back on Stop, or zero after the home
 * commands.
 */
using System;
using Caliburn.Micro;
using Jaldalix.OxLogger;
using Jaldalix.WireBender.Models;

namespace Jaldalix.WireBender.ViewModels
{
    public class MotorRealTimeControlViewModel : PropertyChangedBase
    {
        private readonly StepMotor _motor;
        private Boolean _currentIsEnabled;
        private Int32 _currentPosition;

        public String MotorID
        {
            get { return _motor.ID; }
        }

        public UInt16 MaxSpeed
        {
            get { return _motor.MaxFrequency; }
        }

        public UInt16 Speed
        {
            get; private set;
        }

        public Boolean CurrentIsEnabled
        {
            get { return _currentIsEnabled; }
            set
            {
                // The stored value and the change notice follow the request whether or not the
                // motor call succeeds.
                _currentIsEnabled = value;
                ModbusExceptionCatch(() =>
                                     {
                                         if (_currentIsEnabled)
                                         {
                                             _motor.CurrentEnable();
                                         }
                                         else
                                         {
                                             _motor.CurrentDisable();
                                         }
                                     });
                NotifyOfPropertyChange(() => CurrentIsEnabled);
            }
        }

        public Int32 StepCounter
        {
            get { return _currentPosition; }
            set
            {
                _currentPosition = value;
                NotifyOfPropertyChange(() => StepCounter);
            }
        }

        public MotorRealTimeControlViewModel(StepMotor motor)
        {
            _motor = motor;
            // The field is set directly, so no enable command is sent here; only the default
            // frequency is sent, through SetSpeed.
            _currentIsEnabled = true;
            SetSpeed(_motor.DefaultFrequency);
        }

        public void SetSpeed(UInt16 value)
        {
            Speed = value;
            Log.Write(String.Format("Двигатель [{0}]: частота {1} Гц", _motor.ID, value));
            // Acceleration stays at the motor's default; only the frequency comes from the caller.
            ModbusExceptionCatch(() => _motor.SetSpeedSettings(value, _motor.DefaultAcceleration, 0));
            NotifyOfPropertyChange(() => Speed);
        }

        /// <summary>
        /// Resends the stored Speed, restoring it after something else has changed the motor's
        /// settings.
        /// </summary>
        public void UpdateSpeedSettings()
        {
            SetSpeed(Speed);
        }

        public void MoveForward()
        {
            ModbusExceptionCatch(() =>
                                 {
                                     _motor.SetCwDirection();
                                     _motor.Move();
                                     Log.Write(String.Format("Двигатель [{0}]: вперед", MotorID));
                                 });
        }

        public void Stop()
        {
            ModbusExceptionCatch(() =>
                                 {
                                     _motor.Stop();
                                     Log.Write(String.Format("Двигатель [{0}]: стоп", MotorID));
                                     // The counter is refreshed from the motor's reported position
                                     // after it stops.
                                     StepCounter = _motor.GetPosition();
                                 });
        }

        public void MoveBackward()
        {
            ModbusExceptionCatch(() =>
                                 {
                                     _motor.SetCcwDirection();
                                     _motor.Move();
                                     Log.Write(String.Format("Двигатель [{0}]: назад", MotorID));
                                 });
        }

        public void SetHome()
        {
            // Runs outside ModbusExceptionCatch, so an exception from the motor reaches the caller
            // and the counter is left unchanged.
            _motor.SetHome();
            StepCounter = 0;
            Log.Write(String.Format("Двигатель [{0}]: установлен home", MotorID));
        }

        public void MoveToHome()
        {
            ModbusExceptionCatch(() =>
                                 {
                                     _motor.MoveToHome();
                                     // The counter is set to zero after the command is sent,
                                     // without reading the position back.
                                     StepCounter = 0;
                                     Log.Write(String.Format("Двигатель [{0}]: вернуться в home", MotorID));
                                 });
        }

        /// <summary>
        /// Any exception from the action is logged as lost contact with this motor and swallowed;
        /// the rest of the action after the failing call is skipped.
        /// </summary>
        private void ModbusExceptionCatch(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                Log.Write(String.Format("Нет связи с контроллером двигателя [{0}]", MotorID));
            }
        }
    }
}
