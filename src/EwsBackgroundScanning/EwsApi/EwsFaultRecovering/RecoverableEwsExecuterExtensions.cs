/*
 * Lets void actions use the executer's value-returning Execute by wrapping them in a function that
 * returns a dummy zero.
 */
using System;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi.EwsFaultRecovering
{
    public static class RecoverableEwsExecuterExtensions
    {
        public static void Execute(this IRecoverableEwsExecuter executer, Action action)
        {
            executer.Execute(() =>
            {
                action(); 
                return 0;
            });
        }
    }
}
