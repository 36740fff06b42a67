using System;
using Microsoft.Win32;
using Telrevex.Commonscheduler;
using Xunit;

namespace Tvsu.Tests
{
    public class SchedulerTests
    {
        private static void SetValues(string task, string mode, string dayOfMonth, string second)
        {
            // Only the mode, the day of the month and the second vary. The fixed arguments give
            // hour 10, minute 30 and the command line that the test reads back.
            new SchedulerParser(task).SetValues(mode, dayOfMonth, "0", "10", "30", second, "1", "0",
                "", "", "0", "", "", "0", @"C:\Program Files\Evritra\System Update\tvsu.exe", "/CM -search A", "1", "3",
                "0", "0", "0", "0", "0", "0", "0", "0", "", "");
        }

        [Fact]
        public void SetValuesWritesTheTaskToTheRegistry()
        {
            // A fresh task name, so the key read below can only come from this call.
            string task = "TVSU" + Guid.NewGuid().ToString("N");

            SetValues(task, "8", "15", "5");

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\Scheduler\Tasks\" + task))
            {
                // Numbers are stored as DWORDs, so GetValue gives integers, not the text passed
                // in.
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
        public void AnInvalidValueIsRefusedBeforeAnythingIsWritten()
        {
            // a mode that is no power of 2, a day of the month past the 28th, no second
            foreach (string[] values in new string[][] { new[] { "3", "15", "5" }, new[] { "8", "31", "5" }, new[] { "8", "15", "" } })
            {
                string task = "TVSU" + Guid.NewGuid().ToString("N");

                Assert.Throws<FormatException>(() => SetValues(task, values[0], values[1], values[2]));

                // The refusal must come before the task's key is created.
                Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\Scheduler\Tasks\" + task));
            }
        }
    }
}
