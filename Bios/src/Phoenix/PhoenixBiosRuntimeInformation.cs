/*
 * Identifies the machine's brand by testing brands from an XML profile against SMBIOS strings,
 * then copies the first matching brand into the base fields. The constructor parses only the
 * structure types the brands probe, then tries the brands in profile order. If no brand matches,
 * construction throws NotSupportedException.
 */
using Bios.Smbios;

using SwissArmyKnife.Xml;

using System;
using System.Collections.Generic;
using System.Reflection;

namespace Bios.Phoenix
{
    public class PhoenixBiosRuntimeInformation : BiosRuntimeInformation
    {
        public PhoenixBiosRuntimeInformation(string profile)
        {
            SmbiosParser smbiosParser = new SmbiosParser();

            var biosBrands = XmlUtils.DeserializeFromFile<PhoenixBiosBrand[]>(profile);

            var types = new List<byte>();
            foreach (var biosBrand in biosBrands)
            {
                types.Add(biosBrand.BrandProbeType);
            }
            smbiosParser.Parse(types, null);

            foreach (var biosBrand in biosBrands)
            {
                // Validation happens inside the loop, so a bad entry is only rejected once every
                // earlier brand has failed to match.
                biosBrand.CheckAfterDeserialization();

                if (smbiosParser.TryGetStructures(biosBrand.BrandProbeType, out var structures))
                {
                    foreach (SmbiosStructureHeader structureHeader in structures)
                    {
                        var property = structureHeader.GetType().GetProperty(biosBrand.BrandProbeField);
                        if (property != null)
                        {
                            // The probed property must be a byte string number, since unboxing any
                            // other type throws. For example, ProductName 2 selects Strings[1],
                            // which matches keyword "thinkpad" in any letter case.
                            if (structureHeader.GetString((byte)property.GetValue(structureHeader)).IndexOf(biosBrand.BrandKeyword, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                OnProbeSuccess(biosBrand);
                                return;
                            }
                        }
                    }
                }
            }
            throw new NotSupportedException("Machine not supported.");
        }

        private void OnProbeSuccess(PhoenixBiosBrand brand)
        {
            Manufacturer = brand.Manufacturer;
            DeveloperNation = brand.DeveloperNation;
            BrandName = brand.Name;
            HasBuiltInBattery = brand.HasBuiltInBattery;
            CpuManufacturer = brand.CpuManufacturer;

            // This exact, case-sensitive name on Arm64 overrides the profile's CPU manufacturer.
            if (BrandName == "ThinkPad" && ProcessorArchitecture == System.Runtime.InteropServices.Architecture.Arm64)
            {
                CpuManufacturer = Enums.CpuManufacturer.Qualcomm;
            }
        }
    }
}
