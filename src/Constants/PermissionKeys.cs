/*
 * Maps each folder, module and page action to the permission code that is checked for it.
 */
namespace SelteRo.Common2.Constants
{
    public class PermissionKeys
    {
        /// <summary>
        /// All folder actions except browse and view share "WRITE", so a holder of one of them
        /// passes the checks for all the others too.
        /// </summary>
        public const string AdminFolderPermissionKey = "WRITE";
        public const string AddFolderPermissionKey = "WRITE";
        public const string BrowseFolderPermissionKey = "BROWSE";
        public const string CopyFolderPermissionKey = "WRITE";
        public const string DeleteFolderPermissionKey = "WRITE";
        public const string ManageFolderPermissionKey = "WRITE";
        public const string ViewFolderPermissionKey = "READ";

        /// <summary>
        /// Every module action except view maps to "EDIT", so these keys cannot grant module
        /// actions separately.
        /// </summary>
        public const string AdminModulePermissionKey = "EDIT";
        public const string ContentModulePermissionKey = "EDIT";
        public const string DeleteModulePermissionKey = "EDIT";
        public const string ExportModulePermissionKey = "EDIT";
        public const string ImportModulePermissionKey = "EDIT";
        public const string ManageModulePermissionKey = "EDIT";
        public const string ViewModulePermissionKey = "VIEW";

        /// <summary>
        /// Only navigate and view use "VIEW"; every other page action resolves to "EDIT".
        /// </summary>
        public const string AddPagePermissionKey = "EDIT";
        public const string AdminPagePermissionKey = "EDIT";
        public const string ContentPagePermissionKey = "EDIT";
        public const string CopyPagePermissionKey = "EDIT";
        public const string DeletePagePermissionKey = "EDIT";
        public const string ExportPagePermissionKey = "EDIT";
        public const string ImportPagePermissionKey = "EDIT";
        public const string ManagePagePermissionKey = "EDIT";
        public const string NavigatePagePermissionKey = "VIEW";
        public const string ViewPagePermissionKey = "VIEW";
    }
}
