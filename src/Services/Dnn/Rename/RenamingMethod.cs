/*
 * Lists four renaming strategies, from Overwrite to DateTimeRename, with implicit values zero to
 * three.
 */
namespace SelteRo.Common2.Services.Dnn.Rename
{
    public enum RenamingMethod
	{
		Overwrite,
		PatternRename,
        WindowsRename,
        DateTimeRename
	}
}
