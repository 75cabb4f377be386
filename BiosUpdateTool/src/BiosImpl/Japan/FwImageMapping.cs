/*
 * Describes one firmware image entry read by XmlSerializer, where each property maps to an XML
 * attribute of the same name. Deserialization fills the properties without any validation.
 * CheckAfterDeserialization must therefore be called afterwards. It rejects missing names,
 * verifies that the entry points are hexadecimal, and normalizes the optional fields. ToString
 * renders the entry on a single line.
 */
using System;
using System.Xml.Serialization;
using BiosUpdateTool.BiosImpl.Japan.Enums;

namespace BiosUpdateTool.BiosImpl.Japan
{
    public sealed class FwImageMapping
    {
        [XmlAttribute]
        public string ModelId { get; set; }

        [XmlAttribute]
        public uint BiosBuildId { get; set; }

        [XmlAttribute]
        public string FriendlyNameOfBiosBuildId { get; set; }

        [XmlAttribute]
        public string BiosImageName { get; set; }

        [XmlAttribute]
        public string EcImageName { get; set; }

        /// <summary>
        /// Kept as text; CheckAfterDeserialization only verifies that it parses as a base-16
        /// unsigned 32-bit value, such as FFF00000.
        /// </summary>
        [XmlAttribute]
        public string EntryPointOfBiosImage { get; set; }

        [XmlAttribute]
        public string EntryPointOfEcImage { get; set; }

        [XmlAttribute]
        public bool CheckBootBlockVersion { get; set; }

        [XmlAttribute]
        public bool HasMrc { get; set; }

        [XmlAttribute]
        public bool NeedGenerateCapsuleHashAfterUpdating { get; set; }

        [XmlAttribute]
        public bool NeedSpecifyEcFdla { get; set; }

        /// <summary>
        /// XmlSerializer reads this from the enum member name written in the attribute, and an
        /// unknown name makes deserialization fail.
        /// </summary>
        [XmlAttribute]
        public SupervisorPasswordProbeMethod SvpProbeMethod { get; set; }

        /// <summary>
        /// After CheckAfterDeserialization this is either empty or ends in exactly one space; the
        /// same holds for EcUpdateOptionalArguments.
        /// </summary>
        [XmlAttribute]
        public string BiosUpdateOptionalArguments { get; set; }

        [XmlAttribute]
        public string EcUpdateOptionalArguments { get; set; }

        /// <summary>
        /// The required names are checked in order, so a FormatException reports only the first
        /// missing one.
        /// </summary>
        public void CheckAfterDeserialization()
        {
            if (String.IsNullOrEmpty(ModelId))
            {
                throw new FormatException("The 'ModelId' attribute cannot be empty or null.");
            }

            if (String.IsNullOrEmpty(BiosImageName))
            {
                throw new FormatException("The 'BiosImageName' attribute cannot be empty or null.");
            }

            if (String.IsNullOrEmpty(EcImageName))
            {
                throw new FormatException("The 'EcImageName' attribute cannot be empty or null.");
            }

            // The friendly name is defaulted rather than required, so later readers see empty text
            // instead of null.
            if (FriendlyNameOfBiosBuildId == null)
            {
                FriendlyNameOfBiosBuildId = string.Empty;
            }

            // The parsed values are discarded; these calls only throw FormatException on non-hex
            // text or OverflowException above 0xFFFFFFFF. A null entry point converts to 0 and
            // passes.
            Convert.ToUInt32(this.EntryPointOfBiosImage, 16);
            Convert.ToUInt32(this.EntryPointOfEcImage, 16);
            BiosUpdateOptionalArguments = FixUpdateOptionalArguments(BiosUpdateOptionalArguments);
            EcUpdateOptionalArguments = FixUpdateOptionalArguments(EcUpdateOptionalArguments);
        }

        /// <summary>
        /// Null, empty or whitespace-only input gives an empty string. Otherwise trailing
        /// whitespace is trimmed and one space appended, so "/x  " becomes "/x " while any leading
        /// whitespace is kept. A caller can then place the result directly before further
        /// arguments.
        /// </summary>
        private string FixUpdateOptionalArguments(string arguments)
        {
            if (arguments == null)
            {
                return "";
            }

            arguments = arguments.TrimEnd();
            if (String.IsNullOrEmpty(arguments))
            {
                return "";
            }

            return arguments + " ";
        }

        public override string ToString()
        {
            return String.Format("ModelId: {0}, " +
                                 "BiosBuildId: {1}, " +
                                 "FriendlyNameOfBiosBuildId: {2}, " +
                                 "BiosImageName: {3}, " +
                                 "EcImageName: {4}, " +
                                 "EntryPointOfBiosImage: {5}, " +
                                 "EntryPointOfEcImage: {6}, " +
                                 "HasMrc: {7}, " +
                                 "NeedGenerateCapsuleHashAfterUpdating: {8}, " +
                                 "NeedSpecifyEcFdla: {9}, " +
                                 "SvpProbeMethod: {10}, " +
                                 "BiosUpdateOptionalArguments: {11}, " +
                                 "EcUpdateOptionalArguments: {12}",
                                 ModelId, BiosBuildId, FriendlyNameOfBiosBuildId, BiosImageName, EcImageName, EntryPointOfBiosImage, EntryPointOfEcImage, HasMrc, NeedGenerateCapsuleHashAfterUpdating, NeedSpecifyEcFdla, SvpProbeMethod, BiosUpdateOptionalArguments, EcUpdateOptionalArguments);
        }
    }
}
