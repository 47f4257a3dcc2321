using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Calsaria.Logging
{
    /// <summary>
    /// A log sink that buffers logs up to a max count, this can be useful in UI apps
    /// </summary>
    public class BufferedSink : SinkBase, ILogEventSink
    {
        /// <summary>
        /// Upper bound on retained messages; a value of 0 or less leaves the queue empty after
        /// every enqueue.
        /// </summary>
        private readonly int _maxSize;

        /// <summary>
        /// Buffered collection
        /// </summary>
        private ConcurrentQueue<string> _buffer = new ConcurrentQueue<string>();

        /// <param name="maxSize">Buffer max size in messages count</param>
        public BufferedSink(int maxSize)
        {
            _maxSize = maxSize;
        }

        public virtual void Emit(LogEvent logEvent)
        {
            var data = FormatLogEvent(logEvent);
            EnqueueMsg(data);
        }

        /// <summary>
        /// Enqueue data to buffer collection
        /// </summary>
        public void EnqueueMsg(string message)
        {
            // Enqueue first, then trim from the head, so the newest message always survives and
            // the oldest ones are dropped.
            _buffer.Enqueue(message);

            // remove messages if max is reached
            while (_buffer.Count > _maxSize)
            {
                // Another thread may dequeue concurrently, so a failed TryDequeue is ignored and
                // the loop re-checks Count.
                _buffer.TryDequeue(out var _);
            }
        }

        /// <summary>
        /// Get buffered messages
        /// </summary>
        public IReadOnlyCollection<string> GetBufferedMessages()
        {
            // Returns a snapshot copy, so callers can iterate while new events keep arriving.
            return _buffer.ToArray();
        }

        /// <summary>
        /// Clear the buffer
        /// </summary>
        public void Clear()
        {
            // Swaps in a new queue instead of draining; an enqueue racing with this call may land
            // in the discarded queue.
            _buffer = new ConcurrentQueue<string>();
        }
    }
}
