// Stand-in for the product's notification template engine: fills %NAME% placeholders.
using System.Text.RegularExpressions;

namespace Enterprise.Notifications.Transformation
{
    /// <summary>
    /// Replaces each <c>%NAME%</c> (letters, digits, underscores) by the value of the entity NAME (names compared
    /// without case). A placeholder without a value is left as written; values are inserted as they are, in one pass.
    /// </summary>
    public sealed class TemplateTransformer : ITemplateTransformer
    {
        private static readonly Regex Placeholder = new Regex("%([A-Za-z0-9_]+)%", RegexOptions.Compiled);

        public string Transform(string template, IEntityValueProvider entityValueProvider)
        {
            if (string.IsNullOrEmpty(template))
            {
                return string.Empty;
            }

            var entities = entityValueProvider?.GetAllEntities();
            if (entities == null)
            {
                return template;
            }

            return Placeholder.Replace(template, match => entities.GetValue(match.Groups[1].Value) ?? match.Value);
        }
    }
}
