/*
 * Tests the GUI's logic without WPF. GUIModel is checked to save a SchedulerInfo as the
 * scheduler's task in the registry. LicenseHandling is checked to split updates into those to
 * install and those to defer. One case is an update already deferred whose license was shown, run
 * with a null controller so that any attempt to ask the user would fail. The other is two updates
 * that name each other as coreqs, placed in GUR2.CandidateUpdates; choosing only one of them to
 * install or to defer brings in both.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Telrevex.XmlPackageProcessor;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.Gur;
using Tvsu.Util;
using Tvsukernel.Logic;
using Xunit;

namespace Tvsu.Tests
{
    /// <summary>
    /// The logic of the GUI (001) that runs without WPF
    /// </summary>
    public class GuiTests
    {
        const string Task = @"SOFTWARE\Evritra\Scheduler\Tasks\TVSUAPPLICATION";

        [Fact]
        public void TheScheduleChosenIsSavedAsTheTaskOfTheScheduler()
        {
            TestEnvironment.NewEngineInstallation();
            // The task key is removed first, without throwing if absent, so the values read after
            // the run can only come from this run.
            Registry.LocalMachine.DeleteSubKeyTree(Task, false);

            TestEnvironment.InNewRun(SaveSchedule);

            using (RegistryKey task = Registry.LocalMachine.OpenSubKey(Task))
            {
                // The stored values are not those set: Frequency 0 is saved as Mode 4, and "10:30"
                // is saved as Hour 10 alone.
                Assert.Equal(4, task.GetValue("Mode"));
                Assert.Equal(1, task.GetValue("DayOfWeek"));
                Assert.Equal(10, task.GetValue("Hour"));
                // TypeOfUpdates 0 and NotifyOptions 0 end up as the search C and action INSTALL
                // switches of the scheduled command.
                Assert.Equal("/CM -search C -action INSTALL -scheduler", task.GetValue("TaskParameters"));
            }
        }

        static void SaveSchedule()
        {
            GUIModel model = new GUIModel(ScreenNames.WELCOME);
            SchedulerInfo info = new SchedulerInfo();
            info.Enabled = true;
            info.Frequency = 0;
            info.RunOn = 1;
            info.RunAt = "10:30";
            info.TypeOfUpdates = 0;
            info.NotifyOptions = 0;
            // The assignment alone saves the task; nothing else is called before the run ends.
            model.SchedulerInfo = info;
        }

        [Fact]
        public void TheLicenseOfAnUpdateAlreadyDeferredIsNotAskedAgain()
        {
            string dir = TestEnvironment.NewInstallationDir();
            // A License element is inserted after the Readme, which makes LicenseAvailable true,
            // as checked below.
            File.WriteAllText(dir + "n1abc01us_2_.xml", File.ReadAllText(TestEnvironment.BinDir + "data/n1abc01us_2_.xml")
                .Replace("</Readme>", "</Readme><License type=\"ALLFILES\"><File name=\"license.txt\" /></License>"));
            PackageProcessor processor = new PackageProcessor();
            processor.File = dir + "n1abc01us_2_.xml";
            processor.LoadFromFile();
            Update deferred = new Update();
            deferred.Package = processor.Package;
            deferred.Status = UpdateStatus.DEFERRED;
            Assert.True(deferred.LicenseAvailable);

            // no controller: asking the user would fail
            LicenseHandling licenses = new LicenseHandling(new Update[] { deferred }, null, new Update[] { deferred }, null);
            licenses.ProcessUpdates();

            // The deferred update goes to install as chosen, without any license prompt.
            Assert.Equal(new Update[] { deferred }, licenses.InstallDetails);
        }

        [Fact]
        public void UpdatesThatAreCoreqsOfEachOtherGoTogether()
        {
            string dir = TestEnvironment.NewEngineInstallation();
            // Each descriptor names the other package, in upper case, as its coreq.
            File.WriteAllText(dir + "pkga_2_.xml", SearchTests.Package("pkga", "Critical", "", "<_Coreq><Name>PKGB</Name></_Coreq>", ""));
            File.WriteAllText(dir + "pkgb_2_.xml", SearchTests.Package("pkgb", "Critical", "", "<_Coreq><Name>PKGA</Name></_Coreq>", ""));

            TestEnvironment.InNewRun(InstallOrDeferOneOfCoreqsOfEachOther);
        }

        static void InstallOrDeferOneOfCoreqsOfEachOther()
        {
            // the coreqs as the search loads them
            string dir = EnvironmentManager.InstallDirectory.Replace('/', '\\');
            Update[] updates = new Update[] { new Update(dir + "pkga_2_.xml"), new Update(dir + "pkgb_2_.xml") };
            // The candidates are set before each update loads its coreqs.
            GUR2.CandidateUpdates = updates;
            foreach (Update u in updates)
            {
                u.LoadUpdateCoreqs();
            }
            Update[] a = new Update[] { updates[0] };

            LicenseHandling install = new LicenseHandling(a, null, updates, null);
            install.ProcessUpdates();
            // Only pkga was chosen, yet InstallDetails holds both candidates in their order; the
            // defer case below gives the same for DeferDetails.
            Assert.Equal(updates, install.InstallDetails);

            LicenseHandling defer = new LicenseHandling(new Update[0], a, updates, null);
            defer.ProcessUpdates();
            Assert.Equal(updates, defer.DeferDetails);
        }
    }
}
