/*
 * Checks the files shipped beside VeltaTro's code rather than its logic. The profiles in the
 * output folder are deserialized and must pass their own checks, and the logging profile is used
 * to write a log line. An in-memory profile shows which MTM specifications the check accepts.
 * Source finds the project tree next to VeltaTro.sln. The string test collects every STR_ key used
 * in .cs and .xaml sources, plus derived title keys, and requires each one to be defined in the
 * en-US dictionaries.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using BiosUpdateTool;
using BiosUpdateTool.BiosImpl.Japan;
using SwissArmyKnife.Log.AppLog;
using SwissArmyKnife.Xml;
using VeltaTro;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What VeltaTro ships beside its code: the profiles and the string resources.
    /// </summary>
    public class ProfileTests
    {
        private static readonly string Profiles = Path.Combine(Host.ProgramDirectory, "Rfs", "Profiles");

        /// <summary>
        /// Walks up from the output folder until it finds the folder holding VeltaTro.sln, then
        /// descends into the VeltaTro project. At the filesystem root Parent is null, so the loop
        /// ends in an exception if no solution is found.
        /// </summary>
        private static string Source(params string[] parts)
        {
            var directory = new DirectoryInfo(Host.ProgramDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "VeltaTro.sln")))
            {
                directory = directory.Parent;
            }
            return Path.Combine(new[] { directory.FullName, "VeltaTro" }.Concat(parts).ToArray());
        }

        [Fact]
        public void ShippedProfilesPassTheirChecks()
        {
            var profile = XmlUtils.DeserializeFromFile<VeltaTroProfile>(Path.Combine(Profiles, "Japan", "ThinkPad", "VeltaTroProfile.xml"));
            profile.CheckAfterDeserialization();
            Assert.Equal(MtmUpdateAbility.Full, profile.MtmUpdateSpec.Ability);

            var mapping = XmlUtils.DeserializeFromFile<FwImageMapping[]>(Path.Combine(Profiles, "Japan", "ThinkPad", "FwImageMapping.xml")).Single();
            mapping.CheckAfterDeserialization();
            // The trailing space is part of the expected value.
            Assert.Equal("/sb ", mapping.BiosUpdateOptionalArguments);
            XmlUtils.DeserializeFromFile<BiosUpdateLimit[]>(Path.Combine(Profiles, "Japan", "ThinkPad", "BiosUpdateLimit.xml")).Single().CheckAfterDeserialization();

            var log = Path.Combine(Profiles, "VeltaTro.log");
            // The old log is removed first, so Single proves this run wrote exactly one line.
            File.Delete(log);
            var logger = new Logger(Path.Combine(Profiles, "AppLog.xml"));
            logger.I("started");
            Assert.EndsWith("[Information] started", File.ReadAllLines(log).Single());
        }

        [Fact]
        public void ProfileCheckRefusesAnIncompleteMtmSpecification()
        {
            var profile = new VeltaTroProfile { CompanyName = "Evritra", MtmUpdateSpec = new MtmUpdateSpecification { Ability = MtmUpdateAbility.Full, ModelNumberLength = 6 } };
            // Full ability with only a model number length is refused with ArgumentException.
            // Unsupported passes, and a null specification is refused with FormatException.
            Assert.Throws<ArgumentException>(() => profile.CheckAfterDeserialization());

            profile.MtmUpdateSpec = new MtmUpdateSpecification { Ability = MtmUpdateAbility.Unsupported };
            profile.CheckAfterDeserialization();
            profile.MtmUpdateSpec = null;
            Assert.Throws<FormatException>(() => profile.CheckAfterDeserialization());
        }

        [Fact]
        public void EveryStringThatTheProgramLooksUpIsInTheEnUsDictionaries()
        {
            // Dictionary entries are keyed by the XAML x:Key attribute.
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            var keys = new[] { "Languages", "UI" }
                .SelectMany(d => XDocument.Load(Source("Cultures", d, "StringResource_en-US.xaml")).Root.Elements())
                .Select(e => (string)e.Attribute(x + "Key")).ToList();

            var files = Directory.GetFiles(Source("src"), "*.*", SearchOption.AllDirectories).Where(f => f.EndsWith(".cs") || f.EndsWith(".xaml"));
            // Matches quoted literals starting with STR_ whose last character is not an
            // underscore, so prefixes such as "STR_UI_" that are joined to other text at runtime
            // are skipped. It also matches DynamicResource references in XAML.
            var used = files.SelectMany(f => Regex.Matches(File.ReadAllText(f), @"""(STR_\w+[^_])""|DynamicResource (STR_\w+)").Cast<Match>())
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).Distinct().ToList();
            var interaction = File.ReadAllText(Source("src", "ViewModel", "ApplicationViewModel.cs"));
            // Each id set before ReportProgress also needs a key ending in _TITLE, so those
            // derived keys are checked too.
            var titled = Regex.Matches(interaction.Substring(0, interaction.IndexOf("public void ReportProgress")), @"id = ""(STR_\w+)""")
                .Cast<Match>().Select(m => m.Groups[1].Value + "_TITLE");

            // These two guard the regex itself: if it stopped matching, the final assertion would
            // pass on an empty list.
            Assert.Contains("STR_UPDATE_COMPLETED", used);
            Assert.Contains("STR_UI_NEXT", used);
            Assert.Empty(used.Concat(titled).Except(keys));
        }
    }
}
