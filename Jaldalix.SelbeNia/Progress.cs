/*
 * Forwards reported values to ProgressChanged handlers, posting each report asynchronously to the
 * synchronization context captured at construction.
 */
using System.Threading;

namespace Jaldalix.SelbeNia
{
    public sealed class Progress<T> : IProgress<T>
    {
        private readonly SynchronizationContext _syncContext;

        public event System.Action<T> ProgressChanged;

        public Progress()
        {
            // With no current context, the default one runs posts on thread-pool threads.
            _syncContext = SynchronizationContext.Current ?? new SynchronizationContext();
        }
        public Progress(System.Action<T> handler) : this()
        {
            ProgressChanged += handler;
        }

        void IProgress<T>.Report(T value)
        {
            _syncContext.Post(_ =>
            {
                // Copying the event first means an unsubscribe between the check and the call
                // cannot leave a null to invoke.
                var handler = ProgressChanged;
                if (handler != null)
                    handler(value);
            }, null);
        }
    }
}
