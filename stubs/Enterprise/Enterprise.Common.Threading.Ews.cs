// Stand-in for the namespace Enterprise.Common.Threading of the maker's general utility library: the job runners the EWS scanning code uses.
using System;
using System.Threading;

namespace Enterprise.Common.Threading
{
    /// <summary>Runs jobs on background threads (a service).</summary>
    public interface IJobExecuter
    {
        void Add(Action job);
    }

    /// <summary>Runs each job on a background thread of its own; a job that fails is traced and the process goes on.</summary>
    public sealed class ThreadJobExecuter : IJobExecuter
    {
        public void Add(Action job)
        {
            new Thread(() => ExceptionHandling.CriticalExceptionSafeHandle(job,
                exception => System.Diagnostics.Trace.TraceError("Job failed: " + exception))) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// Hands jobs to an executer with at most a given number running at once: Add waits while that many run.
    /// Dispose waits until every added job has finished.
    /// </summary>
    public sealed class LimitedDegreeOfParallelismJobExecuterWrapper : IDisposable
    {
        public LimitedDegreeOfParallelismJobExecuterWrapper(IJobExecuter jobExecuter, int maxDegreeOfParallelism)
        {
            _jobExecuter = jobExecuter;
            _slots = new SemaphoreSlim(Math.Max(1, maxDegreeOfParallelism));
        }

        public void Add(Action job)
        {
            _slots.Wait();
            _running.AddCount();
            try
            {
                _jobExecuter.Add(() =>
                {
                    try
                    {
                        job();
                    }
                    finally
                    {
                        _slots.Release();
                        _running.Signal();
                    }
                });
            }
            catch
            {
                // The executer refused the job: it will not run, so its slot and count are given back.
                _slots.Release();
                _running.Signal();
                throw;
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _running.Signal();
            _running.Wait();
            _running.Dispose();
            _slots.Dispose();
        }

        private readonly IJobExecuter _jobExecuter;
        private readonly SemaphoreSlim _slots;

        // Starts at one for the wrapper itself, so the count reaches zero only after Dispose and the last job.
        private readonly CountdownEvent _running = new CountdownEvent(1);
        private bool _isDisposed;
    }
}
