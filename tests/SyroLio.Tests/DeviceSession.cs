using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SyroLio.Tests
{
    /// <summary>
    /// The device stand-in run as the README starts it, in a process of its own (the app keeps
    /// statics), against a test server, over a storage folder that outlives it.
    /// </summary>
    public sealed class DeviceSession : IDisposable
    {
        readonly Process _process;
        readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

        public DeviceSession(TestServer server, string storage, params string[] options)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string argument in new[] { Path.Combine(AppContext.BaseDirectory, "Device.dll"), "--storage", storage,
                         "--data-service", $"http://127.0.0.1:{server.HttpPort}/", "--event-server", $"127.0.0.1:{server.TcpPort}" }.Concat(options))
                start.ArgumentList.Add(argument);
            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                    _lines.CompleteAdding();
                else
                    _lines.Add(e.Data);
            };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            Read();
        }

        /// <summary>Runs a command and gives what the device printed until it was ready again.</summary>
        public string Do(string command)
        {
            _process.StandardInput.WriteLine(command);
            return Read();
        }

        /// <summary>The screen, once it satisfies the condition; fails with the last screen after ten seconds.</summary>
        public string Until(Func<string, bool> condition)
        {
            string screen = "";
            for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromSeconds(10); Do("wait 0.2"))
                if (condition(screen = Do("screen")))
                    return screen;
            Assert.Fail("The screen never came:\n" + screen);
            return screen;
        }

        public bool HasExited => _process.WaitForExit(10000);

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit();
        }

        string Read()
        {
            var text = new StringBuilder();
            while (true)
            {
                if (!_lines.TryTake(out string line, TimeSpan.FromSeconds(30)))
                {
                    if (_lines.IsCompleted)
                        break;
                    Assert.Fail("The device stopped answering:\n" + text);
                }
                if (line == "> ")
                    break;
                text.AppendLine(line);
            }
            return text.ToString();
        }
    }
}
