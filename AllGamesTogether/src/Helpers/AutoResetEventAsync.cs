/*
 * Lets async code wait for a signal that is used once: Set completes the oldest waiting task, or,
 * with none waiting, leaves a flag that the next WaitAsync takes and clears. Several Sets with no
 * waiter still release only one later wait. One lock on the queue guards both the queue and the
 * flag.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AllGames_Together.Helpers
{
    /// <summary>
    /// An auto-reset event to await: each Set releases one waiter, or the next WaitAsync when none waits.
    /// </summary>
    internal class AutoResetEventAsync
    {
        private readonly Queue<TaskCompletionSource<bool>> _waiters = new Queue<TaskCompletionSource<bool>>();
        private bool _signaled;

        internal Task WaitAsync()
        {
            return WaitAsync(CancellationToken.None);
        }

        internal Task WaitAsync(CancellationToken token)
        {
            lock (_waiters)
            {
                if (_signaled)
                {
                    _signaled = false;
                    return Task.CompletedTask;
                }

                // Continuations run asynchronously, so none runs inside Set's lock.
                var waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                // A cancelled waiter stays queued; Set's TrySetResult fails on it and moves on to
                // the next.
                token.Register(() => waiter.TrySetCanceled(token));
                _waiters.Enqueue(waiter);
                return waiter.Task;
            }
        }

        internal void Set()
        {
            lock (_waiters)
            {
                while (_waiters.Count > 0)
                {
                    if (_waiters.Dequeue().TrySetResult(true))
                        return;
                }

                _signaled = true;
            }
        }
    }
}
