/*
 * Value type that bundles the renaming method, pattern, file name and parent folder for a rename.
 */
using DotNetNuke.Services.FileSystem;

namespace SelteRo.Common2.Services.Dnn.Rename
{
	public struct RenameOptions
	{
		public RenamingMethod RenameMethod { get; set; }
		public string Pattern { get; set; }
		public string FileName { get; set; }
		public IFolderInfo ParentFolder { get; set; }
	}
}
