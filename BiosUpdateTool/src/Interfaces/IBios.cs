using System.Threading.Tasks;
using BiosUpdateTool.Enums;
using BiosUpdateTool.SingleCapsule;

namespace BiosUpdateTool.Interfaces
{
    /// <summary>
    /// The update engine that the screens talk to.
    /// </summary>
    public interface IBios
    {
        /// <summary>
        /// Returns the message of the single capsule found for this machine, or null when the
        /// machine or the firmware folder has none.
        /// </summary>
        SingleCapsuleUpdateMessage CheckIfSingleCapsuleUpdate(string externalFwDirectory);

        /// <summary>
        /// Runs the update off the calling thread. The result object is filled when the task ends.
        /// </summary>
        Task<bool> UpdateAsync(IBiosUpdateInteraction interaction, out BiosUpdateResult result);

        /// <summary>
        /// Acknowledges an alert, an error or an information.
        /// </summary>
        void NotifyOnConfirmation();

        /// <summary>
        /// Answers a confirmation.
        /// </summary>
        void NotifyOnConfirmation(BiosUpdateConfirmationResult result);

        void EnterSupervisorPassword(string supervisorPassword);
    }
}
