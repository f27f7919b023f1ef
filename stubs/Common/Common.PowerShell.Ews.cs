// Stand-in for the namespace Common.PowerShell of the product's common library (runs Exchange Management Shell scripts).
using System;
using Enterprise.Common;
using Enterprise.Common.Logging;

namespace Common.PowerShell
{
    /// <summary>PowerShell engine version a script needs.</summary>
    public enum PowershellVersion
    {
        Version2,
    }

    /// <summary>A script failed, or could not be started.</summary>
    public class PowerShellScriptExecutionException : Exception
    {
        public PowerShellScriptExecutionException(string message)
            : base(message)
        {
        }

        public PowerShellScriptExecutionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>The PowerShell with the Exchange snap-in that scripts run in (a service of the host: declared only).</summary>
    public interface IExchangePowerShellHost
    {
        /// <summary>Runs the script text with the argument line; throws PowerShellScriptExecutionException when it fails.</summary>
        void Run(string script, string arguments, PowershellVersion version);
    }

    /// <summary>
    /// Runs a script in the Exchange Management Shell of <see cref="Host"/>. Without a host there is no shell to
    /// run in, and Run fails with PowerShellScriptExecutionException.
    /// </summary>
    public sealed class ExchangePowerShellScript
    {
        public ExchangePowerShellScript(IComponentLogger logger, PowershellVersion version)
        {
            _logger = logger;
            _version = version;
        }

        /// <summary>The shell scripts run in; set by the process that hosts the code.</summary>
        public static IExchangePowerShellHost Host { get; set; }

        public void Run(string script, string arguments)
        {
            var host = Host ?? throw new PowerShellScriptExecutionException("No Exchange Management Shell is available to run the script.");
            _logger.WriteVerbose("Running an Exchange PowerShell script (" + _version + ") with arguments " + arguments + ".");
            try
            {
                host.Run(script, arguments, _version);
            }
            catch (PowerShellScriptExecutionException)
            {
                throw;
            }
            catch (Exception exception) when (!exception.IsCriticalException())
            {
                throw new PowerShellScriptExecutionException("The PowerShell script failed: " + exception.Message, exception);
            }
        }

        private readonly IComponentLogger _logger;
        private readonly PowershellVersion _version;
    }
}
