/*
 * Evaluates detection rules built in code against registry values, a driver inventory file and the
 * inventory manager, and checks the hardware IDs the INF parser returns. Registry tests write
 * values under one test key and delete the whole key in finally. Each evaluation method runs
 * through InNewRun after a fresh engine installation is made. The helpers build
 * DetectionMethodElement rules from a type name and parameters, then wrap them in the
 * DetectInstallElement that RuleEvaluator evaluates.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Telrevex.WindowsInstaller;
using Telrevex.XmlPackageProcessor;
using Tvsu.Egather;
using Tvsu.Environment;
using Tvsu.Gur;
using Tvsu.Util;
using Xunit;

namespace Tvsu.Tests
{
    /// <summary>
    /// The rules the search and the installers rest on
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The key below HKEY_LOCAL_MACHINE that the registry tests write; the rule helpers prefix
        /// it with the hive name because the Key parameter takes a full path.
        /// </summary>
        const string Key = @"SOFTWARE\TvsuRuleTest";

        [Fact]
        public void RegistryVersionRuleComparesTheVersionsByTheirNumbers()
        {
            TestEnvironment.NewEngineInstallation();
            TestEnvironment.SetValue(Key, "Version", "2.10.1");
            try
            {
                TestEnvironment.InNewRun(EvaluateRegistryVersions);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(Key);
            }
        }

        /// <summary>
        /// Wraps a rule in the DetectInstall element that EvaluateRule is given.
        /// </summary>
        static DetectInstallElement DetectInstall(IRule rule)
        {
            DetectInstallElement detectInstall = new DetectInstallElement();
            detectInstall.Rule = rule;
            return detectInstall;
        }

        static IRule RegistryVersion(string pattern)
        {
            return RegistryValue("Version", null, "Version", pattern);
        }

        /// <summary>
        /// Builds a _RegistryKeyValue rule, where every value is added under the same parameter
        /// name so several values form one multi-valued parameter, as the REG_MULTI_SZ checks need;
        /// Type may be null.
        /// </summary>
        static IRule RegistryValue(string keyName, string type, string parameter, params string[] values)
        {
            DetectionMethodElement method = new DetectionMethodElement("_RegistryKeyValue");
            method.Parameters["Key"] = @"HKEY_LOCAL_MACHINE\" + Key;
            method.Parameters["KeyName"] = keyName;
            method.Parameters["Type"] = type;
            foreach (string value in values)
            {
                method.Parameters.Add(parameter, value);
            }
            return method;
        }

        static void EvaluateRegistryVersions()
        {
            RuleEvaluator rules = new RuleEvaluator(null, false);
            // With 2.10.1 stored, a trailing caret acts as a lower bound, and 2.9^ holds because
            // 10 is compared as a number above 9, although as text "2.10" sorts before "2.9".
            Assert.True(rules.EvaluateRule(DetectInstall(RegistryVersion("2.9^"))));
            // A leading caret acts as an upper bound, and 2.10.1 exceeds 2.10.0.
            Assert.False(rules.EvaluateRule(DetectInstall(RegistryVersion("^2.10.0"))));
            // A range includes its upper end, so 2.10.1 matches 2.10^2.10.1, and the extra .0 on
            // the next line still compares equal.
            Assert.True(rules.EvaluateRule(DetectInstall(RegistryVersion("2.10^2.10.1"))));
            Assert.True(rules.EvaluateRule(DetectInstall(RegistryVersion("2.10.1.0"))));
            // Not(2.10.1) is false because the value equals 2.10.1, so the And is false even
            // though 2^ holds.
            NotElement not = new NotElement();
            not.Rules.Add(RegistryVersion("2.10.1"));
            AndElement and = new AndElement();
            and.Rules.Add(RegistryVersion("2^"));
            and.Rules.Add(not);
            Assert.False(rules.EvaluateRule(DetectInstall(and)));
            // A DetectInstall element with no rule evaluates to true.
            Assert.True(rules.EvaluateRule(new DetectInstallElement()));
            // Under the Level parameter the value is matched as a pattern, so 2.10.* covers 2.10.1
            // and 2.9.* does not.
            Assert.True(rules.EvaluateRule(DetectInstall(RegistryValue("Version", null, "Level", "2.10.*"))));
            Assert.False(rules.EvaluateRule(DetectInstall(RegistryValue("Version", null, "Level", "2.9.*"))));
        }

        [Fact]
        public void RegistryValueRulesMatchTheWholeValue()
        {
            TestEnvironment.NewEngineInstallation();
            // The 300-character string and the 300 zero bytes check that long values are compared
            // whole.
            TestEnvironment.SetValue(Key, "Bios", new string[] { "Evritra - 1040", "Ver 1.00" });
            TestEnvironment.SetValue(Key, "Component", new byte[] { 1, 2, 3 });
            TestEnvironment.SetValue(Key, "Path", new string('p', 300));
            TestEnvironment.SetValue(Key, "Table", new byte[300]);
            try
            {
                TestEnvironment.InNewRun(EvaluateRegistryValues);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(Key);
            }
        }

        static void EvaluateRegistryValues()
        {
            RuleEvaluator rules = new RuleEvaluator(null, false);
            // A REG_MULTI_SZ matches only when all of its strings are given; the first may differ
            // in case, but one string fewer or one extra fails.
            Assert.True(rules.EvaluateRule(DetectInstall(RegistryValue("Bios", "REG_MULTI_SZ", "Value", "evritra - 1040", "Ver 1.00"))));
            Assert.False(rules.EvaluateRule(DetectInstall(RegistryValue("Bios", "REG_MULTI_SZ", "Value", "Evritra - 1040"))));
            Assert.False(rules.EvaluateRule(DetectInstall(RegistryValue("Bios", "REG_MULTI_SZ", "Value", "Evritra - 1040", "Ver 1.00", "Ver 2.00"))));
            // Binary values are written as two hex digits per byte, so 010203 matches the three
            // bytes while a prefix or an extra byte fails.
            Assert.True(rules.EvaluateRule(DetectInstall(RegistryValue("Component", "REG_BINARY", "Value", "010203"))));
            Assert.False(rules.EvaluateRule(DetectInstall(RegistryValue("Component", "REG_BINARY", "Value", "0102"))));
            Assert.False(rules.EvaluateRule(DetectInstall(RegistryValue("Component", "REG_BINARY", "Value", "01020304"))));
            Assert.True(rules.EvaluateRule(DetectInstall(RegistryValue("Path", null, "Value", new string('p', 300)))));
            // The 300 zero bytes become 600 hex zeros, and changing only the last byte to 01
            // fails, so every byte is compared.
            Assert.True(rules.EvaluateRule(DetectInstall(RegistryValue("Table", "REG_BINARY", "Value", new string('0', 600)))));
            Assert.False(rules.EvaluateRule(DetectInstall(RegistryValue("Table", "REG_BINARY", "Value", new string('0', 598) + "01"))));
            // Looking up a value under a missing subkey returns false rather than throwing.
            Assert.False(new Wow64RegistryKey().ExistsValueName("HKEY_LOCAL_MACHINE", Key + @"\Missing", "Path"));

            // The operation string adds a DWORD named Count with value 5, read back through the
            // registry API as kind DWord and the int 5.
            RegistryUtil.ExecuteRegistryOperation(@"/add /path HKEY_LOCAL_MACHINE\" + Key + " /key Count /value 5 /type dword");
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Key))
            {
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("Count"));
                Assert.Equal(5, key.GetValue("Count"));
            }
        }

        [Fact]
        public void DriverRulesReadTheValuesOfEachDriverOfTheInventory()
        {
            string dir = TestEnvironment.NewEngineInstallation();
            Directory.CreateDirectory(dir + "egather");
            // The inventory lists two drivers, of which only snd_hda_intel has a Version, plus a
            // memory total that GetDec reads back.
            File.WriteAllText(dir + "egather/sysreco.XML", "<EGATHER><SECTION ID=\"DEVICE DRIVERS AND SERVICES\"><TABLE ID=\"Device Drivers\">"
                + "<ROW><STR ID=\"Service\">e1000e</STR><STR ID=\"Path\">/sys/bus/pci/drivers/e1000e</STR><STR ID=\"Timestamp\"></STR></ROW>"
                + "<ROW><STR ID=\"Service\">snd_hda_intel</STR><STR ID=\"Version\">2.0</STR><STR ID=\"Path\">/sys/bus/pci/drivers/snd_hda_intel</STR>"
                + "<STR ID=\"Timestamp\"></STR></ROW></TABLE></SECTION><SECTION ID=\"SYSTEM SUMMARY\"><TABLE ID=\"Memory\"><ROW ID=\"\">"
                + "<DEC ID=\"Total\">40960</DEC></ROW></TABLE></SECTION></EGATHER>");

            TestEnvironment.InNewRun(EvaluateDrivers);
        }

        static IRule Driver(string service, string version)
        {
            DetectionMethodElement method = new DetectionMethodElement("_Driver");
            method.Parameters["Service"] = service;
            method.Parameters["Version"] = version;
            return method;
        }

        static void EvaluateDrivers()
        {
            // The parser reads the inventory through the engine's install directory, where the
            // test method wrote it before InNewRun.
            EgatherParser parser = new EgatherParser(EnvironmentManager.InstallDirectory + "egather/sysreco.XML");
            RuleEvaluator rules = new RuleEvaluator(parser, false);
            Assert.True(rules.EvaluateRule(DetectInstall(Driver("snd_hda_intel", "2.0"))));
            // e1000e has no Version entry, so a version rule against it is false.
            Assert.False(rules.EvaluateRule(DetectInstall(Driver("e1000e", "2.0"))));
            // The ROW's empty ID attribute is matched by passing an empty string.
            Assert.Equal(40960, parser.GetDec("SYSTEM SUMMARY", "Memory", "", "Total"));
        }

        [Fact]
        public void CompleteInventoryRunsAgainAfterItIsInvalidated()
        {
            // Reuses the search tests' installation setup, which is what the inventory manager
            // runs against.
            SearchTests.NewSearchInstallation();

            TestEnvironment.InNewRun(RunInventories);
        }

        static void RunInventories()
        {
            Assert.NotNull(EgatherManager.Egather);
            // After invalidation, reading the medium inventory must not hand back the complete
            // one, so the complete inventory is expected to be a different object from it.
            EgatherManager.InvalidateEgather();
            EgatherParser medium = EgatherManager.EgatherMedium;
            Assert.NotSame(medium, EgatherManager.Egather);
        }

        [Fact]
        public void InfParserGivesTheHardwareIdsOfTheDevicesOfTheManufacturer()
        {
            string inf = TestEnvironment.NewInstallationDir() + "driver.inf";
            // Through the Manufacturer section, the manufacturer token resolves by way of Strings
            // to a models section, where the Audio line lists two IDs and the Modem line lists
            // one.
            File.WriteAllText(inf, "[Manufacturer]\n%Mfg% = Models, NTamd64 ; the platforms\n[Models.NTamd64]\n"
                + "%Audio% = Install, PCI\\VEN_8086&DEV_1234, PCI\\CC_0403\n%Modem% = Install, PCI\\VEN_8086&DEV_5678\n"
                + "[Strings]\nMfg = \"Evritra\"\nAudio = \"Evritra Audio\"\nModem = \"Evritra Modem\"\n");

            // Filtered by manufacturer and device description, only the first ID of the Audio line
            // is returned and its second ID is not.
            Assert.Equal(@"PCI\VEN_8086&DEV_1234", new INFParser(inf, "Evritra", new string[] { "Evritra Audio" }).HardwareID);
            // An empty manufacturer and a null device list give the first ID of every model line,
            // joined by commas without spaces.
            Assert.Equal(@"PCI\VEN_8086&DEV_1234,PCI\VEN_8086&DEV_5678", new INFParser(inf, "", null).HardwareID);
            // A manufacturer not named in the file yields an empty string.
            Assert.Equal("", new INFParser(inf, "Other", null).HardwareID);
        }
    }
}
