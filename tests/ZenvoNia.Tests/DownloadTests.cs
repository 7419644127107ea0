using System;
using System.IO;
using System.Threading;
using DorveNia;
using Downloader;
using Xunit;

namespace ZenvoNia.Tests
{
    /// <summary>
    /// Downloads to the robot stand-in (stubs/robot) that tests/run starts; ROBOT_PORT names its
    /// port and ROBOT_RECORD the file it writes each download to.
    /// </summary>
    public class DownloadTests
    {
        [Fact]
        public void DownloadReachesTheRobotWithZeroPadding()
        {
            string port = Environment.GetEnvironmentVariable("ROBOT_PORT");
            string record = Environment.GetEnvironmentVariable("ROBOT_RECORD");
            Assert.False(string.IsNullOrEmpty(port) || string.IsNullOrEmpty(record),
                "ROBOT_PORT and ROBOT_RECORD are not set; tests/run starts the robot stand-in");
            // One full group of 16 and three bytes more, padded with zeros to two groups.
            byte[] binary = { 0x01, 0x0A, 0x1B, 0xFF, 0x00, 0x7E, 0x80, 0x42, 0x10, 0x20, 0x30, 0x40,
                0x50, 0x60, 0x70, 0x90, 0xA5, 0x5A, 0xC3 };
            byte[] expected = new byte[32];
            binary.CopyTo(expected, 0);
            File.Delete(record);

            BinaryDownloader.Create(port).Download(binary, new Listener(), 16, 0);

            // The stand-in writes the record after a pause of about a second with no data.
            for (int i = 0; i < 50 && !File.Exists(record); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(record), "the robot stand-in recorded nothing in " + record);
            Assert.Equal(expected, File.ReadAllBytes(record));
        }

        class Listener : IProgressListener
        {
            public void Start()
            {
            }

            public void StartStep(int iStartProgress, int iFinishProgress, string stepIntro)
            {
            }

            public void SubProgress(int iSubProgress)
            {
            }

            public void FinishStep()
            {
            }

            public void Finish()
            {
            }
        }
    }
}
