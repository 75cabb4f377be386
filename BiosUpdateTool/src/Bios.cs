/*
 * Lets an update engine, running on its own thread, block on each question it puts to the UI until
 * the UI answers. Each protected helper hands a message to the IBiosUpdateInteraction and then
 * waits on a semaphore; the matching public method, called from the UI side, stores any answer and
 * releases that semaphore. Alerts, errors and information share one acknowledgment semaphore,
 * while yes/no answers and passwords each have their own, so an answer only wakes a wait of its
 * own kind.
 */
using System.Threading;
using System.Threading.Tasks;
using BiosUpdateTool.Enums;
using BiosUpdateTool.Interfaces;
using BiosUpdateTool.SingleCapsule;

namespace BiosUpdateTool
{
    /// <summary>
    /// The part shared by the engines: an update runs off the UI thread and waits here for the
    /// answers that the UI gives through <see cref="NotifyOnConfirmation()"/>,
    /// <see cref="NotifyOnConfirmation(BiosUpdateConfirmationResult)"/> and
    /// <see cref="EnterSupervisorPassword"/>.
    /// </summary>
    public abstract class Bios : IBios
    {
        /// <summary>
        /// Below this charge a battery counts as low.
        /// </summary>
        public const byte MinimumBatteryLifePercent = 25;

        /// <summary>
        /// All three start at zero, so each Wait blocks until a release; a release that comes
        /// before the Wait is counted and lets that Wait pass at once.
        /// </summary>
        private readonly SemaphoreSlim _acknowledged = new SemaphoreSlim(0);
        private readonly SemaphoreSlim _answered = new SemaphoreSlim(0);
        private readonly SemaphoreSlim _passwordEntered = new SemaphoreSlim(0);
        private BiosUpdateConfirmationResult _answer;
        private string _supervisorPassword;

        public abstract SingleCapsuleUpdateMessage CheckIfSingleCapsuleUpdate(string externalFwDirectory);

        public abstract Task<bool> UpdateAsync(IBiosUpdateInteraction interaction, out BiosUpdateResult result);

        public void NotifyOnConfirmation()
        {
            _acknowledged.Release();
        }

        public void NotifyOnConfirmation(BiosUpdateConfirmationResult result)
        {
            // The answer is stored before the release so that Confirm, woken by that release,
            // reads this value.
            _answer = result;
            _answered.Release();
        }

        public void EnterSupervisorPassword(string supervisorPassword)
        {
            _supervisorPassword = supervisorPassword;
            _passwordEntered.Release();
        }

        protected void Alert(IBiosUpdateInteraction interaction, BiosUpdateAlert alert)
        {
            interaction.Alert(alert);
            _acknowledged.Wait();
        }

        protected void MessageError(IBiosUpdateInteraction interaction, BiosUpdateError error, params object[] args)
        {
            interaction.MessageError(error, args);
            _acknowledged.Wait();
        }

        protected void MessageInformation(IBiosUpdateInteraction interaction, BiosUpdateInformation information)
        {
            interaction.MessageInformation(information);
            _acknowledged.Wait();
        }

        /// <summary>
        /// Returns true when the user answers Yes.
        /// </summary>
        protected bool Confirm(IBiosUpdateInteraction interaction, BiosUpdateConfirmation confirmation)
        {
            interaction.Confirm(confirmation);
            _answered.Wait();
            // Any answer other than Yes counts as a refusal.
            return _answer == BiosUpdateConfirmationResult.Yes;
        }

        protected string AskSupervisorPassword(IBiosUpdateInteraction interaction, bool isRetry)
        {
            interaction.NeedSupervisorPassword(isRetry);
            _passwordEntered.Wait();
            return _supervisorPassword;
        }
    }
}
