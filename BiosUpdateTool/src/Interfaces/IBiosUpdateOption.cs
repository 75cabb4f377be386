namespace BiosUpdateTool.Interfaces
{
    public interface IBiosUpdateOption
    {
        MtmUpdateSpecification MtmUpdateSpec { get; }
        bool IsSilent { get; }
        bool NoReboot { get; }
        bool IsSkipPowerCheck { get; }
        bool NeedReboot { get; set; }
        bool IsUpdateMtm { get; }

        /// <summary>
        /// Null while the default MTM is to be written.
        /// </summary>
        string MtmToBeUpdated { get; }

        void NeedUpdateMtm(string mtm);
        void NeedUpdateMtmToDefault();
        void DisableUpdatingMtm();
    }
}
