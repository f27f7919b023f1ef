/*
 * Builds replacement content for a VSAPI message from a value provider, and updates that message's
 * properties.
 */
using Enterprise.Notifications;

namespace BusinessRules.Antivirus {

    public interface IVsapiMessageContentFactory {

        string CreateNewContent(InterceptorContext.IVsapiMessage message, IEntityValueProvider valueProvider);

        void UpdateMessageProperties(InterceptorContext.IVsapiMessage message);

    }

}
