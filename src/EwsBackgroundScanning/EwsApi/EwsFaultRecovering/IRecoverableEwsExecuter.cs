/*
 * Declares running an EWS operation through a recoverable executor and returning its result.
 */
using System;

using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi.EwsFaultRecovering {

    public interface IRecoverableEwsExecuter {

        TResult Execute<TResult>(Func<TResult> operation);
    }
}
