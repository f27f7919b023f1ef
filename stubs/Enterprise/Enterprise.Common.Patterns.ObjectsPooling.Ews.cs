// Stand-in for the namespace Enterprise.Common.Patterns.ObjectsPooling of the maker's general utility library.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Enterprise.Common.Logging;
using Enterprise.Common.Services.ServiceProcessManagement;

namespace Enterprise.Common.Patterns.ObjectsPooling
{
    /// <summary>Lends pooled objects to operations, one operation per object at a time.</summary>
    public interface IObjectsPool<T>
    {
        /// <summary>Runs the operation on an object of the pool, waiting while all of them are lent.</summary>
        void Operate(Action<T> operation);
    }

    /// <summary>
    /// A pool that makes objects with the factory when needed, up to the maximum size, and reuses them; Dispose
    /// disposes the objects made.
    /// </summary>
    public sealed class ObjectsPool<T> : IObjectsPool<T>, IDisposable
    {
        public ObjectsPool(Func<T> factory, int maxSize)
        {
            _factory = factory;
            _slots = new SemaphoreSlim(Math.Max(1, maxSize));
        }

        public void Operate(Action<T> operation)
        {
            _slots.Wait();
            try
            {
                var pooled = Take();
                try
                {
                    operation(pooled);
                }
                finally
                {
                    lock (_sync)
                    {
                        _idle.Push(pooled);
                    }
                }
            }
            finally
            {
                _slots.Release();
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                foreach (var created in _created)
                {
                    (created as IDisposable)?.Dispose();
                }

                _created.Clear();
                _idle.Clear();
            }
        }

        private T Take()
        {
            lock (_sync)
            {
                if (_idle.Count != 0)
                {
                    return _idle.Pop();
                }
            }

            // Made outside the lock: a factory may be slow. The semaphore already keeps the count within the maximum.
            var made = _factory();
            lock (_sync)
            {
                _created.Add(made);
            }

            return made;
        }

        private readonly Func<T> _factory;
        private readonly SemaphoreSlim _slots;
        private readonly object _sync = new object();
        private readonly Stack<T> _idle = new Stack<T>();
        private readonly List<T> _created = new List<T>();
    }

    /// <summary>
    /// Base of adapters that call a pooled service: each call runs on a pooled object within a timeout. A call that
    /// times out, or fails while the out-of-process controller is shutting down, is logged and gives the fallback
    /// result; other failures reach the caller.
    /// </summary>
    public abstract class TolerantToShutdownObjectsPoolAdapterBase<T>
    {
        protected TolerantToShutdownObjectsPoolAdapterBase(IObjectsPool<T> objectsPool,
            IOutprocControllerStateProvider outprocControllerStateProvider, ISupportInformationLogger supportInformationLogger)
        {
            _objectsPool = objectsPool;
            _outprocControllerStateProvider = outprocControllerStateProvider;
            _supportInformationLogger = supportInformationLogger;
        }

        protected TResult Execute<TResult>(Func<T, TResult> operation, TimeSpan timeout, TResult fallbackResult)
        {
            var call = Task.Run(() =>
            {
                var result = fallbackResult;
                _objectsPool.Operate(adaptee => result = operation(adaptee));
                return result;
            });

            try
            {
                if (call.Wait(timeout))
                {
                    return call.Result;
                }

                _supportInformationLogger.Log("A call to the pooled " + typeof(T).Name + " did not complete within " + timeout + ".");
                return fallbackResult;
            }
            catch (AggregateException exception) when (exception.InnerExceptions.Count == 1)
            {
                var inner = exception.InnerExceptions[0];
                if (!inner.IsCriticalException() && _outprocControllerStateProvider.IsShuttingDown)
                {
                    _supportInformationLogger.Log("A call to the pooled " + typeof(T).Name + " failed during shutdown: " + inner);
                    return fallbackResult;
                }

                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(inner).Throw();
                throw;
            }
        }

        protected void Execute(Action<T> operation, TimeSpan timeout)
        {
            Execute(adaptee =>
            {
                operation(adaptee);
                return true;
            }, timeout, false);
        }

        private readonly IObjectsPool<T> _objectsPool;
        private readonly IOutprocControllerStateProvider _outprocControllerStateProvider;
        private readonly ISupportInformationLogger _supportInformationLogger;
    }
}
