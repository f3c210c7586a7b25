/*
 * Ids the pages and the startup checks share: why startup was refused, which wizard phase a page
 * is, the centre buttons a page shows (the same bits as PhaseData.VisibleButton) and who asked to
 * abort an update.
 */
using Talretec.Update.Updater.Page;

namespace Talretec.Update
{
    /// <summary>
    /// None, the default, means every startup check passed.
    /// </summary>
    public enum CheckStartup
    {
        None,
        RunOldUpdate,
        Duplicate,
        Abort_NoMutex,
    }
}

namespace Talretec.Update.Updater
{
    public enum PagePhase
    {
        Null,
        IsContinue,
        Check,
        Begin,
        Select,
        DoUpdate,
        Rollback,
        End,
    }

    public enum PxCenterButton
    {
        Update = PhaseData.VisibleButton.Update,
        Back = PhaseData.VisibleButton.Retry,
        OK = PhaseData.VisibleButton.Close,
        Cancel = PhaseData.VisibleButton.Cancel,
    }

    public enum AbortType
    {
        User,
        System,
    }
}
