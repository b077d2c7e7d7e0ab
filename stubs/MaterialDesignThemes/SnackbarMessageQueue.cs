// Stand-in for the MaterialDesignThemes package (not served here): queues short messages for a Snackbar.
using System;
using System.Collections.Generic;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Messages wait here until a Snackbar bound to this queue shows them, one at a time, each for
    /// the duration given to the constructor.
    /// </summary>
    public class SnackbarMessageQueue
    {
        private readonly Queue<object> _messages = new Queue<object>();

        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
            MessageDuration = messageDuration;
        }

        internal TimeSpan MessageDuration { get; }

        internal event EventHandler MessageEnqueued;

        public void Enqueue(object content)
        {
            lock (_messages)
            {
                _messages.Enqueue(content);
            }

            MessageEnqueued?.Invoke(this, EventArgs.Empty);
        }

        internal bool TryDequeue(out object content)
        {
            lock (_messages)
            {
                return _messages.TryDequeue(out content);
            }
        }
    }
}
