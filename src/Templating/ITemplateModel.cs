/*
 * Model for template rendering; each one must supply its data as an XML string.
 */
namespace SelteRo.Common2.Templating
{
    public interface ITemplateModel
    {
        string ToXml();
    }
}
