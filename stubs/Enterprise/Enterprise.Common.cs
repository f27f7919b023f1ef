// Stand-in for the namespace Enterprise.Common of the maker's general utility library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Enterprise.Common
{
    /// <summary>Source of the current time (a service, so tests can move the clock).</summary>
    public interface ICurrentTimeProvider
    {
        DateTime GetCurrentUtcTime();

        DateTime GetCurrentLocalTime();
    }

    /// <summary>Watches message processing for hangs (a service).</summary>
    public interface IDeadlockWatcher
    {
    }

    /// <summary>Thrown when a code contract (a guard or a not-null promise) is broken.</summary>
    public class ContractViolationException : Exception
    {
        public ContractViolationException(string message)
            : base(message)
        {
        }
    }

    /// <summary>Thrown when a switch meets an enum value it does not know.</summary>
    public class InvalidEnumValueException : Exception
    {
        public InvalidEnumValueException(Enum value)
            : base(value == null
                ? "Invalid enum value: null."
                : string.Format("Invalid value '{0}' of enum {1}.", value, value.GetType().FullName))
        {
        }
    }

    /// <summary>Contract checks that throw <see cref="ContractViolationException"/>.</summary>
    public static class Guard
    {
        public static void CheckTrue(bool condition, string message)
        {
            if (!condition)
            {
                throw new ContractViolationException(message);
            }
        }

        public static void EnsureNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ContractViolationException(name + " must not be null.");
            }
        }
    }

    /// <summary>Runs code so that non-critical exceptions go to a handler and critical ones propagate.</summary>
    public static class ExceptionHandling
    {
        public static void CriticalExceptionSafeHandle(Action action, Action<Exception> exceptionHandler)
        {
            try
            {
                action();
            }
            catch (Exception exception) when (!exception.IsCriticalException())
            {
                exceptionHandler(exception);
            }
        }

        public static T CriticalExceptionSafeHandle<T>(Func<T> func, Func<Exception, T> exceptionHandler)
        {
            try
            {
                return func();
            }
            catch (Exception exception) when (!exception.IsCriticalException())
            {
                return exceptionHandler(exception);
            }
        }

        /// <summary>As the two-argument form; the final action runs afterwards in every case.</summary>
        public static T CriticalExceptionSafeHandle<T>(Func<T> func, Func<Exception, T> exceptionHandler, Action finallyAction)
        {
            try
            {
                return CriticalExceptionSafeHandle(func, exceptionHandler);
            }
            finally
            {
                finallyAction();
            }
        }

        /// <summary>
        /// True for exceptions after which the process state cannot be trusted (out of memory,
        /// stack overflow, access violation, thread abort, broken program).
        /// </summary>
        public static bool IsCriticalException(this Exception exception)
        {
            return exception is OutOfMemoryException
                || exception is StackOverflowException
                || exception is AccessViolationException
                || exception is ThreadAbortException
                || exception is InvalidProgramException
                || (exception is TargetInvocationException && exception.InnerException != null
                    && exception.InnerException.IsCriticalException());
        }
    }

    /// <summary>Ready-made delegates.</summary>
    public static class Actions
    {
        public static void DoNothing()
        {
        }

        public static void DoNothing<T>(T argument)
        {
        }
    }

    /// <summary>Weak event subscriptions: the handler does not keep its target alive.</summary>
    public static class Weak
    {
        /// <summary>
        /// Wraps the handler so that it holds its target weakly; once the target is collected the
        /// wrapper does nothing.
        /// </summary>
        public static System.Action Action(System.Action handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            if (handler.Target == null)
            {
                return handler;
            }

            var weakTarget = new WeakReference(handler.Target);
            var method = handler.Method;
            return () =>
            {
                var target = weakTarget.Target;
                if (target != null)
                {
                    method.Invoke(target, null);
                }
            };
        }
    }

    /// <summary>String helpers.</summary>
    public static class StringExtensions
    {
        /// <summary>True when the string has at least one non-white-space character.</summary>
        public static bool IsNotBlank(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>True when any string of the sequence equals the value under the given comparison.</summary>
        public static bool Contains(this IEnumerable<string> source, string value, StringComparison comparison)
        {
            return source != null && source.Any(item => string.Equals(item, value, comparison));
        }
    }

    /// <summary>Null-result guards for delegates and values.</summary>
    public static class NotNullExtensions
    {
        /// <summary>Returns the value, or throws the exception the factory makes when it is null.</summary>
        public static T GetNotNull<T>(this T value, Func<Exception> exceptionFactory) where T : class
        {
            if (value == null)
            {
                throw exceptionFactory();
            }

            return value;
        }

        /// <summary>Wraps the factory so that a null result throws <see cref="ContractViolationException"/>.</summary>
        public static Func<T> ToNotNullResultGuarded<T>(this Func<T> func) where T : class
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            return () => func().GetNotNull(
                () => new ContractViolationException("The delegate returned null where a " + typeof(T).Name + " was expected."));
        }
    }

    /// <summary>Stream helpers.</summary>
    public static class StreamExtensions
    {
        private const int DefaultBufferSize = 81920;

        /// <summary>Flushes pending writes and moves to the start, so the whole content can be read.</summary>
        public static void SetStreamToProcessingSuitableState(this Stream stream)
        {
            if (stream.CanWrite)
            {
                stream.Flush();
            }

            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
        }

        /// <summary>Copies everything from the current position of the source to the destination.</summary>
        public static void CarryAll(this Stream source, Stream destination)
        {
            source.CarryAll(destination, DefaultBufferSize);
        }

        public static void CarryAll(this Stream source, Stream destination, int bufferSize)
        {
            source.CopyTo(destination, bufferSize);
            destination.Flush();
        }
    }
}
