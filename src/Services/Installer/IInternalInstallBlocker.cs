/*
 * Tracks whether an install is running; begin and end calls should be paired so that
 * IsInstallInProgress reflects it.
 */
namespace SelteRo.Common2.Services.Installer
{
    public interface IInternalInstallBlocker
    {
        void RegisterInstallBegining();
        void RegisterInstallEnd();
        bool IsInstallInProgress();
    }
}
