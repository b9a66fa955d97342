/*
 * Implements the notification contract with WPF message boxes, each captioned with the title given
 * to the constructor. Questions show a question icon and turn the clicked button into a bool or
 * nullable bool. Errors and plain notices show an OK-only box with an error or information icon.
 */
using System.Windows;

namespace Jaldalix.OxDialogsProvider
{
    public class UserNotificationsProvider : IUserNotificationsProvider
    {
        private readonly string _title;

        public UserNotificationsProvider(string title)
        {
            _title = title;
        }

        public bool AskUser(string questionMessage)
        {
            MessageBoxResult result = MessageBox.Show(
                questionMessage, _title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            // Any result other than Yes counts as false.
            return result == MessageBoxResult.Yes;
        }

        public bool? AskUserWithCancel(string questionMessage)
        {
            var result = MessageBox.Show(questionMessage, _title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            switch (result)
            {
                case MessageBoxResult.Yes:
                    return true;

                case MessageBoxResult.No:
                    return false;

                case MessageBoxResult.Cancel:
                    return null;
            }

            // Any other result, such as None, is treated like cancel.
            return null;
        }

        public void NotifyError(string errorMessage)
        {
            MessageBox.Show(errorMessage, _title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void Notify(string message)
        {
            // Asterisk shows the same icon as Information.
            MessageBox.Show(message, _title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
