/*
 * Declares a check of whether a message has reached its send limit.
 */
using InterceptorContext;

namespace BusinessRules.Antivirus.BulkMessagesFiltering {

    public interface IBulkMessagesFilter {

        bool IsMessageSendLimitAchieved(IAntivirusTransportMessage message);
    }

}
