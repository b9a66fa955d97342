/*
 * Contract for yes/no and yes/no/cancel questions and for error and informational messages.
 */
namespace Jaldalix.OxDialogsProvider
{
    public interface IUserNotificationsProvider
    {
        bool AskUser(string questionMessage);
        bool? AskUserWithCancel(string questionMessage);
        void NotifyError(string errorMessage);
        void Notify(string message);

    }
}
