/*
 * Names the contexts a serialization can target: all, none, user UI, admin UI, summary,
 * export/import or custom.
 */
namespace SelteRo.Common2.Serialization
{
    public enum SerialiationScope
    {
        All,
        None,
        UserUi,
        AdminUi,
        Summary,
        ExportImport,
        Custom
    }
}
