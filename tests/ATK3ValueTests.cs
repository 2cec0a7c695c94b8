/*
 * Tests ATK3Value and the program entry point against atk3_device.py, a Python script that xUnit
 * starts afresh for each test on a loopback port. The constructor moves into the stubs folder,
 * starts the script and waits until it accepts TCP connections. Dispose kills the process. Tests
 * poll ReadyForValues up to 50 times at 100 ms, the same wait Main uses.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ATK3_Tool
{
    /// <summary>
    /// Tests against the stand-in device, run from stubs/ where bin\curl.exe lies
    /// </summary>
    public class ATK3ValueTests : IDisposable
    {
        private Process device;
        private string IP;

        /// <summary>
        /// Starts the stand-in device on a free port of 127.0.0.1
        /// </summary>
        public ATK3ValueTests()
        {
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
            Directory.SetCurrentDirectory(stubs);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Binding port 0 makes the OS pick a free port; the listener is stopped so the script
            // can bind that port itself.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            IP = "127.0.0.1:" + port;
            device = Process.Start(new ProcessStartInfo("python3", "atk3_device.py " + port) { UseShellExecute = false });
            // This gives the script about 5 seconds to start listening; if it never does, the
            // constructor still returns and the tests fail later.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Stops the stand-in device
        /// </summary>
        public void Dispose()
        {
            device.Kill();
        }

        [Fact]
        public void MainWritesTheForm()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // EntryPoint is Main, with arguments in the order IP, form, field; the test expects
            // the written value to contain the form's action attribute.
            object code = typeof(ATK3Value).Assembly.EntryPoint.Invoke(null, new object[] { new string[] { IP, "/audio.htm", "volume" } });
            Assert.Equal(0, code);
            Assert.Contains("action=\"/audio.htm\"", output.ToString());
        }

        [Fact]
        public void PageOfAnotherFormClearsTheEarlierForm()
        {
            ATK3Value value = new ATK3Value("/audio.htm", IP);
            for (int i = 0; i < 50 && !value.ReadyForValues; i++)
                Thread.Sleep(100);
            Assert.True(value.ReadyForValues);
            value.getForm("/status.htm");
            Assert.False(value.ReadyForValues);
            for (int i = 0; i < 50 && value.DefaultForm != string.Empty; i++)
                Thread.Sleep(100);
            Assert.Equal(string.Empty, value.DefaultForm);
            Assert.False(value.ReadyForValues);
        }

        [Fact]
        public void CurlFromTheSearchPathFetchesTheForm()
        {
            // The absolute bin path goes into PATH before the directory changes, because bin lies
            // relative to stubs, not pages.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath("bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Directory.SetCurrentDirectory("pages");
            ATK3Value value = new ATK3Value("/audio.htm", IP);
            for (int i = 0; i < 50 && !value.ReadyForValues; i++)
                Thread.Sleep(100);
            Assert.True(value.ReadyForValues);
        }

        [Fact]
        public void NoIPMarksTheFormNotReady()
        {
            ATK3Value value = new ATK3Value();
            // ReadyForValues is set first so the assertion shows that getForm clears it when no IP
            // was given.
            value.ReadyForValues = true;
            value.getForm("/audio.htm");
            Assert.False(value.ReadyForValues);
        }
    }
}
