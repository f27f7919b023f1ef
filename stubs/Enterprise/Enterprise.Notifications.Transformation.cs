// Stand-in for the namespace Enterprise.Notifications.Transformation of an outside library (template filling).
namespace Enterprise.Notifications.Transformation
{
    /// <summary>Fills a notification template with entity values (a service: declared only).</summary>
    public interface ITemplateTransformer
    {
        string Transform(string template, IEntityValueProvider entityValueProvider);
    }
}
