namespace SelteRo.Common2.Model.Upgrade
{
    /// <summary>
    /// Arguments passed in module install events (e.g. ModuleVersionInstalled, ModuleUninstalled)
    /// </summary>
    public class ModuleUpgradeEventArgs
    {
        /// <summary>
        /// Module AppCode (unique ID for the DNN module)
        /// </summary>
        public string AppCode
        {
            get; set;
        }

        /// <summary>
        /// True if the upgrade succeeded, false if it failed.
        /// 
        /// In the case of ModuleVersionInstalling, it is 
        /// possible to cancel the installation by returning false.
        /// </summary>
        public bool Success
        {
            // Defaults to false, so a handler must set true explicitly to report success.
            get; set;
        }
    }
}
