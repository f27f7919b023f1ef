// Stand-in for the namespace Kse.Ksc.Integration.Interfaces of the product's administration-server integration library.
namespace Kse.Ksc.Integration.Interfaces
{
    /// <summary>Sends product events to the administration server (a service: declared only).</summary>
    public interface IKseProductSpecificKscEventsNotifier
    {
        /// <summary>Gives the settings of the events this product sends.</summary>
        KscEventSettingsFactory KscEventSettingsFactory { get; }

        void NotifyEvent(KscEvent kscEvent);
    }

    /// <summary>Gives the settings of each kind of event the product sends to the administration server.</summary>
    public sealed class KscEventSettingsFactory
    {
        /// <summary>Event type of a detected dangerous object (a virus or a suspicious object).</summary>
        public const string DangerousObjectDetectedEventType = "DangerousObjectDetected";

        /// <summary>Event type of an attachment caught by attachment filtering.</summary>
        public const string DangerousAttachmentDetectedEventType = "DangerousAttachmentDetected";

        public KscEventSettings CreateDangerousObjectDetectedEventSettings()
        {
            return new KscEventSettings(DangerousObjectDetectedEventType);
        }

        public KscEventSettings CreateDangerousAttachmentDetectedEventSettings()
        {
            return new KscEventSettings(DangerousAttachmentDetectedEventType);
        }
    }

    /// <summary>What kind of event is sent; completed with a description it becomes the event.</summary>
    public sealed class KscEventSettings
    {
        public KscEventSettings(string eventType)
        {
            EventType = eventType;
        }

        public string EventType { get; }

        public KscEvent ToKscEventWithDescription(string description)
        {
            return new KscEvent(EventType, description);
        }
    }

    /// <summary>One event for the administration server.</summary>
    public sealed class KscEvent
    {
        public KscEvent(string eventType, string description)
        {
            EventType = eventType;
            Description = description;
        }

        public string EventType { get; }

        public string Description { get; }
    }
}
