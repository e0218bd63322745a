/*
 * Runs each queued transfer on one dedicated background thread, in the order the transfers were
 * added, and counts the ones not yet finished so callers can ask whether the worker is idle. A
 * transfer that throws is logged to the Windows event log under the Jallavex source, and the loop
 * goes on with the next one.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Jallavex.Synchronization.Service.EventsHandling;

namespace Jallavex.Synchronization.Service.OperationsHandlers
{
    /// <summary>
    /// Runs queued transfers one after the other on a background thread.
    /// </summary>
    internal class TransferWorker
    {
        private readonly BlockingCollection<IEvent> queue = new BlockingCollection<IEvent>();
        private readonly Action<IEvent> transfer;
        /// <summary>
        /// Counts transfers added but not finished. Add raises it before queuing, so IsIdle cannot
        /// read zero while an added event is still waiting.
        /// </summary>
        private int pending;

        public TransferWorker(string name, Action<IEvent> transfer)
        {
            this.transfer = transfer;
            // The thread is a background thread, so it does not keep the process alive. It
            // consumes the queue for as long as the process runs.
            new Thread(Run) { IsBackground = true, Name = name }.Start();
        }

        public bool IsIdle
        {
            get { return pending == 0; }
        }

        public void Add(IEvent ev)
        {
            Interlocked.Increment(ref pending);
            queue.Add(ev);
        }

        private void Run()
        {
            foreach (var ev in queue.GetConsumingEnumerable())
            {
                try
                {
                    transfer(ev);
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry("Jallavex", "Transfer - " + ex, EventLogEntryType.Error);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }
    }
}
