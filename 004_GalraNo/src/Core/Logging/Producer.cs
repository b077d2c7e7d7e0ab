/*
 * Puts log messages on the shared MessageQueue for a consumer, which is signalled through
 * SyncEvents.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GalraNo.Core.Logging
{
    internal class Producer : IProducerEvents
    {
        MessageQueue _queue = null;
        SyncEvents _syncEvents = null;
        public event MessageLoggingHandler MessageLogging;

        public Producer(MessageQueue queue, SyncEvents syncEvents)
        {
            this._queue = queue;
            this._syncEvents = syncEvents;
        }

        public void QueueMessage(QueueMsg msg)
        {
            // Once ExitThreadEvent is set, messages are dropped without being queued.
            if (_syncEvents.ExitThreadEvent.WaitOne(0, false))
            {
                return;
            }

            bool logOriginal = false;
            QueueMsg originalQMsg = msg;
            // A MessageLogging handler may replace msg and set logOriginal; the original is also
            // queued, but only when it differs and targets another LogWriter.
            this.FireMessageLogging(ref msg, ref logOriginal);

            // The queue's SyncRoot is the lock shared with the reader, and NewItemEvent is set
            // inside it after the enqueue.
            lock (((System.Collections.ICollection)_queue).SyncRoot)
            {
                _queue.Enqueue(msg);

                //Only log the original message, if event firer asked for it and it is different than msg 
                if (logOriginal && !originalQMsg.Equals(msg) && !Equals(originalQMsg.LogTarget, msg.LogTarget))
                {
                    _queue.Enqueue(originalQMsg);
                }
                _syncEvents.NewItemEvent.Set();
            }

            //Check size of queue, and pause process to allow 'Consumer' to catch up
            if (_queue.Count > 6000)
            {
                // Past 6000 queued items the caller sleeps 500 ms to let the consumer catch up;
                // the count is read outside the lock.
                System.Threading.Thread.Sleep(500);
            }
        }

        void FireMessageLogging(ref QueueMsg msg, ref bool logOriginal)
        {
            if (MessageLogging != null)
                MessageLogging(this, ref msg, ref logOriginal);
        }


    }
}
