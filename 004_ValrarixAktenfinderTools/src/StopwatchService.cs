/*
 * Keeps named stopwatches per instance. Start creates and runs one under an id, and Stop pauses
 * it. GetElapsedTimeMessage reports the time and, by default, removes the entry so the id can be
 * started again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Valrarix.Aktenfinder.Tools
{
    public class StopwatchService
    {
        private readonly Dictionary<string, Stopwatch> _stopwatches =  new Dictionary<string, Stopwatch>();

        public void Start(string id)
        {
            // Dictionary.Add throws for an id that is already present, so an id must be discarded
            // before it is reused.
            _stopwatches.Add(id, new Stopwatch());
            _stopwatches.TryGetValue(id, out Stopwatch stopwatch);
            if (stopwatch == null)
                throw new InvalidOperationException($"Stopwatch with id {id} does not exist.");
            stopwatch.Start();
        }

        public void Stop(string id)
        {
            _stopwatches.TryGetValue(id, out Stopwatch stopwatch);
            if (stopwatch == null)
                throw new InvalidOperationException($"Stopwatch with id {id} does not exist.");
            stopwatch.Stop();
        }

        public string GetElapsedTimeMessage(string id, bool discardStopwatch = true)
        {
            _stopwatches.TryGetValue(id, out Stopwatch stopwatch);
            if (stopwatch == null)
                throw new InvalidOperationException($"Stopwatch with id {id} does not exist.");
            // If Stop was not called, the stopwatch is still running and this reads the time
            // elapsed so far.
            var ts = stopwatch.Elapsed;
            // Seconds and Milliseconds are the components of Elapsed, not totals, giving for
            // example 'load | 2 s 45 ms'.
            var output = $"{id} | {ts.Seconds} s {ts.Milliseconds} ms";
            if (discardStopwatch)
                Discard(id);
            return output;
        }

        private void Discard(string id)
        {
            _stopwatches.Remove(id);
        }
    }
}
