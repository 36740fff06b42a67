/*
 * Round-trips a package descriptor. It is loaded and validated against an XSD, and its required
 * files are confirmed. It is then saved under a new name and reloaded, so the parsed model shows
 * what the save wrote. A second test expects validation against other schemas to fail, and expects
 * a truncated XML to leave no package and no required files.
 */
using System;
using System.IO;
using Telrevex.XmlPackageProcessor;
using Xunit;

namespace Tvsu.Tests
{
    public class PackageTests
    {
        /// <summary>
        /// Each test gets its own copy of the sample descriptor in a fresh directory, so saves and
        /// added files leave the shared data unchanged.
        /// </summary>
        private static string NewPackageFolder()
        {
            string dir = TestEnvironment.NewInstallationDir();
            File.Copy(TestEnvironment.BinDir + "data/n1abc01us_2_.xml", dir + "n1abc01us_2_.xml");
            return dir;
        }

        [Fact]
        public void PackageProcessorLoadsValidatesAndSavesADescriptor()
        {
            string dir = NewPackageFolder();
            // The installer and readme must exist beside the descriptor for HasRequireFiles to be
            // true, and the nine characters of "installer" are the Size of 9 checked below.
            File.WriteAllText(dir + "setup.exe", "installer");
            File.WriteAllText(dir + "readme.txt", "readme");
            PackageProcessor processor = new PackageProcessor();
            processor.File = dir + "n1abc01us_2_.xml";
            processor.Schema = TestEnvironment.BinDir + "PCDSchema2_30.xsd";

            processor.LoadFromFile();
            Assert.True(processor.Valid);
            Assert.True(processor.HasRequireFiles);
            // File is changed before SaveToFile, so the copy is written to a new path and the
            // following LoadFromFile parses the saved copy.
            processor.File = dir + "saved_2_.xml";
            processor.SaveToFile();
            processor.LoadFromFile();
            PackageElement package = processor.Package;

            Assert.Equal("n1abc01us", package.Id);
            Assert.Equal("Pilote audio", package.Title.Descs[1].Value);
            Assert.Equal(SeverityType.Critical, package.Severity.Type);
            Assert.Equal(RebootType.RebootRequired, package.Reboot.Type);
            Assert.Equal(new DateTime(2026, 11, 30), package.ReleaseDate.Date);
            Assert.Equal("setup.exe /s", package.Install.Cmdline[0].Command);
            // The return codes stay a single comma-separated string rather than a list.
            Assert.Equal("0,3010", package.Install.RC);
            Assert.Equal(FileListType.FILTERED, package.Files.Readmes.Type);
            Assert.Equal(9, package.Files.Installers[0].Size);
            // The CRC read back is expected to equal one computed now from setup.exe on disk.
            Assert.Equal(Telrevex.Util.CrcGenerator.GetCrc(dir + "setup.exe"), package.Files.Installers[0].CRC);
            // Rules are reached through their base type and must be cast to the concrete element,
            // and the caret stays part of the stored parameter text.
            Assert.Equal("1.02^", ((DetectionMethodElement)package.DetectInstall.Rule).Parameters["Version"]);
            AndElement and = (AndElement)package.Dependencies.Rule;
            // GetValues returns every entry of the repeated OS parameter, in the order expected
            // here.
            Assert.Equal(new string[] { "WIN7", "WIN8" }, ((DetectionMethodElement)and.Rules[0]).Parameters.GetValues("OS"));
            Assert.Equal("n1abc00us", ((_CoreqElement)((NotElement)and.Rules[1]).Rules[0]).Name);
            Assert.Equal("HDA", ((DetectionMethodElement)and.Rules[2]).Devices[0].Parameter);
        }

        [Fact]
        public void ADescriptorOfAnotherVersionOrAFileMissingIsRefused()
        {
            string dir = NewPackageFolder();
            PackageProcessor processor = new PackageProcessor();
            processor.File = dir + "n1abc01us_2_.xml";
            processor.Schema = TestEnvironment.BinDir + "PCDSchema2_29.xsd";
            processor.LoadFromFile();

            Assert.False(processor.Valid);
            // The static validator gives the same refusal without a processor instance.
            Assert.True(PackageProcessor.ValidateDescriptor(dir + "n1abc01us_2_.xml", TestEnvironment.BinDir + "PCDSchema2_30X.xsd") == false);
            Assert.False(processor.HasRequireFiles);

            // A descriptor cut off inside an element makes loading leave Package null rather than
            // throw.
            File.WriteAllText(dir + "broken_2_.xml", "<Package id=\"x\"><Title>");
            processor.File = dir + "broken_2_.xml";
            processor.LoadFromFile();
            Assert.Null(processor.Package);
            Assert.False(processor.HasRequireFiles);
        }
    }
}
