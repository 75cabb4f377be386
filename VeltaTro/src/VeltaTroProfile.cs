using System;
using System.Xml.Serialization;
using BiosUpdateTool;
using WpfExtension.Enums;

namespace VeltaTro
{
    /// <summary>
    /// The brand's profile of the tool, read from VeltaTroProfile.xml; call CheckAfterDeserialization
    /// before use.
    /// </summary>
    public sealed class VeltaTroProfile
    {
        [XmlAttribute]
        public string CompanyName { get; set; }

        [XmlAttribute]
        public string CopyRight { get; set; }

        /// <summary>
        /// The logo is shown only when both dimensions are positive.
        /// </summary>
        [XmlAttribute]
        public double CompanyLogoWidth { get; set; }

        [XmlAttribute]
        public double CompanyLogoHeight { get; set; }

        /// <summary>
        /// Shell animates Fade and Slide; any other value shows the new page without a transition.
        /// </summary>
        [XmlAttribute]
        public PageTransitionType PageTransitionAnimation { get; set; }

        [XmlAttribute]
        public bool IsUpdateSerialNumberSupported { get; set; }

        /// <summary>
        /// Checked only when IsUpdateSerialNumberSupported is true, where zero is rejected.
        /// </summary>
        [XmlAttribute]
        public byte SerialNumberLength { get; set; }

        /// <summary>
        /// Read as a child element rather than an attribute, and required.
        /// </summary>
        public MtmUpdateSpecification MtmUpdateSpec { get; set; }

        /// <exception cref="FormatException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public void CheckAfterDeserialization()
        {
            // Rules are checked in order and the first broken one throws, so later ones go
            // unchecked.
            if (string.IsNullOrEmpty(CompanyName))
            {
                throw new FormatException("The 'CompanyName' attribute cannot be empty or null.");
            }
            if (CopyRight == null)
            {
                CopyRight = string.Empty;
            }
            if (IsUpdateSerialNumberSupported && SerialNumberLength == 0)
            {
                throw new FormatException("The 'SerialNumberLength' attribute cannot be zero when the serial number can be updated.");
            }
            if (MtmUpdateSpec == null)
            {
                throw new FormatException("The 'MtmUpdateSpec' element cannot be missing.");
            }
            MtmUpdateSpec.Check();
        }
    }
}
