using BiosUpdateTool.Enums;

namespace BiosUpdateTool.Interfaces
{
    /// <summary>
    /// What the engine tells the user and asks of them. Calls come from the engine's thread.
    /// </summary>
    public interface IBiosUpdateInteraction
    {
        bool NeedCheckChargedBattery { get; set; }
        bool NeedConfirmBeforeUpdating { get; }
        bool RetryOnSvpIncorrect { get; }
        string ExternalFwDirectory { get; set; }

        void MessageInformation(BiosUpdateInformation information, params object[] args);
        void MessageError(BiosUpdateError error, params object[] args);
        void Alert(BiosUpdateAlert alert, params object[] args);
        void Confirm(BiosUpdateConfirmation confirmation, params object[] args);
        void NeedSupervisorPassword(bool isRetry);
        void ReportProgress(BiosUpdateProgress progress);
        void OnBiosUpdateLimitChanged(BiosUpdateLimit updateLimit);
    }
}
