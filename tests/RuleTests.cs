using System;
using System.IO;
using Microsoft.Win32;
using Telrevex.WindowsInstaller;
using Telrevex.XmlPackageProcessor;
using Tvsu.Gur;
using Xunit;

namespace Tvsu.Tests
{
    /// <summary>
    /// The rules the search and the installers rest on
    /// </summary>
    public class RuleTests
    {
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

        static DetectInstallElement DetectInstall(IRule rule)
        {
            DetectInstallElement detectInstall = new DetectInstallElement();
            detectInstall.Rule = rule;
            return detectInstall;
        }

        static IRule RegistryVersion(string pattern)
        {
            DetectionMethodElement method = new DetectionMethodElement("_RegistryKeyValue");
            method.Parameters["Key"] = @"HKEY_LOCAL_MACHINE\" + Key;
            method.Parameters["KeyName"] = "Version";
            method.Parameters["Version"] = pattern;
            return method;
        }

        static void EvaluateRegistryVersions()
        {
            RuleEvaluator rules = new RuleEvaluator(null, false);
            Assert.True(rules.EvaluateRule(DetectInstall(RegistryVersion("2.9^"))));
            Assert.False(rules.EvaluateRule(DetectInstall(RegistryVersion("^2.10.0"))));
            Assert.True(rules.EvaluateRule(DetectInstall(RegistryVersion("2.10^2.10.1"))));
            Assert.True(rules.EvaluateRule(DetectInstall(RegistryVersion("2.10.1.0"))));
            NotElement not = new NotElement();
            not.Rules.Add(RegistryVersion("2.10.1"));
            AndElement and = new AndElement();
            and.Rules.Add(RegistryVersion("2^"));
            and.Rules.Add(not);
            Assert.False(rules.EvaluateRule(DetectInstall(and)));
            Assert.True(rules.EvaluateRule(new DetectInstallElement()));
        }

        [Fact]
        public void InfParserGivesTheHardwareIdsOfTheDevicesOfTheManufacturer()
        {
            string inf = TestEnvironment.NewInstallationDir() + "driver.inf";
            File.WriteAllText(inf, "[Manufacturer]\n%Mfg% = Models, NTamd64 ; the platforms\n[Models.NTamd64]\n"
                + "%Audio% = Install, PCI\\VEN_8086&DEV_1234, PCI\\CC_0403\n%Modem% = Install, PCI\\VEN_8086&DEV_5678\n"
                + "[Strings]\nMfg = \"Evritra\"\nAudio = \"Evritra Audio\"\nModem = \"Evritra Modem\"\n");

            Assert.Equal(@"PCI\VEN_8086&DEV_1234", new INFParser(inf, "Evritra", new string[] { "Evritra Audio" }).HardwareID);
            Assert.Equal(@"PCI\VEN_8086&DEV_1234,PCI\VEN_8086&DEV_5678", new INFParser(inf, "", null).HardwareID);
            Assert.Equal("", new INFParser(inf, "Other", null).HardwareID);
        }
    }
}
