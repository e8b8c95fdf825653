// Stand-in for the host's common libraries: logging, LINQ helpers, the connection error, the
// operations queue, the video archive contract, the video pool and the work queue of a player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using TallaRen.Timex.TimexSharedStandard.Log;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    public static class TimexLog
    {
        public static TimexLogger ForContext(Type context) => new TimexLogger(context);
    }

    /// <summary>Writes to standard error, each line headed by the class that logs it.</summary>
    public sealed class TimexLogger
    {
        private readonly Type context;

        internal TimexLogger(Type context) => this.context = context;

        public void Error(Exception exception) => Console.Error.WriteLine($"[{context.Name}] {exception}");
    }
}

namespace TallaRen.Timex.ArmoLibStandard.LinqEx
{
    public static class LinqEx
    {
        /// <summary>Runs the action on the item and returns the item.</summary>
        public static T Do<T>(this T item, Action<T> action)
        {
            action(item);
            return item;
        }

        /// <summary>Runs the action only on an item that is not null.</summary>
        public static void IfNotNull<T>(this T item, Action<T> action) where T : class
        {
            if (item != null)
            {
                action(item);
            }
        }

        /// <summary>The items of first whose key no item of second has.</summary>
        public static IEnumerable<TFirst> ExceptBy<TFirst, TSecond, TKey>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second,
            Func<TFirst, TKey> firstKey, Func<TSecond, TKey> secondKey)
        {
            HashSet<TKey> keys = new HashSet<TKey>(second.Select(secondKey));
            return first.Where(item => !keys.Contains(firstKey(item)));
        }
    }
}

namespace TallaRen.Timex.Common.ExternalSystems
{
    public enum ECategoryRequiringSynchronization { None }

    /// <summary>The external system could not be reached or refused the login.</summary>
    public sealed class ConnectionException : Exception { }
}

namespace TallaRen.Timex.Common.Controllers
{
    /// <summary>The host's queue of operations: a queued operation is recorded here.</summary>
    public static class OperationsController
    {
        public static readonly List<(string ElementId, string OperatorName)> SyncConfigOperations = new List<(string, string)>();

        public static void CreateSyncConfigOperation(string elementId, string operatorName)
        {
            lock (SyncConfigOperations)
            {
                SyncConfigOperations.Add((elementId, operatorName));
            }
        }
    }
}

namespace TallaRen.Timex.Common.Commands
{
    public sealed class CancellationTokenCanceler : ICanceler
    {
        public CancellationTokenCanceler(CancellationToken token) => Token = token;

        public CancellationToken Token { get; }
    }
}

namespace TallaRen.Timex.Common.Constants
{
    public static class Justifications
    {
        public const string NECESSARY_FOR_DESIGNER = "Necessary for the designer";
    }
}

namespace TallaRen.Timex.Messaging.Contracts.VideoArchive
{
    public sealed class VideoArchiveIntervalDto
    {
        public DateTime BeginUTC { get; set; }
        public DateTime EndUTC { get; set; }
    }
}

namespace TallaRen.Timex.Common.Others
{
    public static class TaskEx
    {
        /// <summary>Logs the task's exception if it faults.</summary>
        public static Task LogOnFaulted(this Task task) =>
            task.ContinueWith(t => TimexLog.ForContext(typeof(TaskEx)).Error(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Keeps minCount objects that the factory made ahead, off the callers' threads. Each Get hands
    /// out one of them and has another made in its place; the pool takes nothing back. Dispose
    /// disposes those not handed out, once made, and a Get after it has one made for itself alone.
    /// </summary>
    public sealed class AsyncPool<T> : IDisposable where T : IDisposable
    {
        private readonly Func<T> factory;
        private readonly Queue<Task<T>> ready = new Queue<Task<T>>();

        public AsyncPool(Func<T> factory, int minCount, int maxCount)
        {
            this.factory = factory;
            for (int i = 0; i < minCount; i++)
            {
                ready.Enqueue(Task.Run(factory));
            }
        }

        public Task<T> Get()
        {
            lock (ready)
            {
                if (ready.Count == 0)
                {
                    return Task.Run(factory);
                }

                ready.Enqueue(Task.Run(factory));
                return ready.Dequeue();
            }
        }

        public void Dispose()
        {
            lock (ready)
            {
                foreach (Task<T> made in ready)
                {
                    try
                    {
                        made.Result.Dispose();
                    }
                    catch (AggregateException)
                    {
                        // Its making failed: there is nothing to dispose.
                    }
                }

                ready.Clear();
            }
        }
    }

    /// <summary>
    /// Runs queued work one piece after another, in the order it was queued: EnqueueAsync's on the
    /// thread pool, EnqueueSync's on the synchronization context given (on the pool if none).
    /// A piece that throws is logged and the queue goes on.
    /// </summary>
    public sealed class ObservableProcessQueue : IDisposable
    {
        private readonly SynchronizationContext context;
        private readonly object gate = new object();
        private Task last = Task.CompletedTask;
        private volatile bool disposed;

        public ObservableProcessQueue(SynchronizationContext context) => this.context = context;

        public void EnqueueAsync(Action action) => Enqueue(action, null);

        public void EnqueueSync(Action action) => Enqueue(action, context);

        public void Dispose() => disposed = true;

        private void Enqueue(Action action, SynchronizationContext on)
        {
            lock (gate)
            {
                last = last.ContinueWith(_ => Run(action, on), TaskScheduler.Default).Unwrap();
            }
        }

        private Task Run(Action action, SynchronizationContext on)
        {
            var done = new TaskCompletionSource<bool>();
            void Step(object state)
            {
                try
                {
                    if (!disposed) action();
                }
                catch (Exception e)
                {
                    TimexLog.ForContext(typeof(ObservableProcessQueue)).Error(e);
                }
                done.SetResult(true);
            }

            if (on == null)
                Step(null);
            else
                on.Post(Step, null);
            return done.Task;
        }
    }
}
