using System;
using Microsoft.Win32;
using Telrevex.Commonscheduler;
using Xunit;

namespace Tvsu.Tests
{
    public class SchedulerTests
    {
        private static void SetValues(string task, string mode)
        {
            new SchedulerParser(task).SetValues(mode, "15", "0", "10", "30", "5", "1", "0",
                "", "", "0", "", "", "0", @"C:\Program Files\Evritra\System Update\tvsu.exe", "/CM -search A", "1", "3",
                "0", "0", "0", "0", "0", "0", "0", "0", "", "");
        }

        [Fact]
        public void SetValuesWritesTheTaskToTheRegistry()
        {
            string task = "TVSU" + Guid.NewGuid().ToString("N");

            SetValues(task, "8");

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\Scheduler\Tasks\" + task))
            {
                Assert.Equal(8, key.GetValue("Mode"));
                Assert.Equal(15, key.GetValue("DayOfMonth"));
                Assert.Equal(10, key.GetValue("Hour"));
                Assert.Equal(30, key.GetValue("Minute"));
                Assert.Equal(5, key.GetValue("Second"));
                Assert.Equal("/CM -search A", key.GetValue("TaskParameters"));
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("CPUPriority"));
            }
        }

        [Fact]
        public void AnInvalidModeIsRefusedBeforeAnythingIsWritten()
        {
            string task = "TVSU" + Guid.NewGuid().ToString("N");

            Assert.Throws<FormatException>(() => SetValues(task, "3"));

            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\Scheduler\Tasks\" + task));
        }
    }
}
