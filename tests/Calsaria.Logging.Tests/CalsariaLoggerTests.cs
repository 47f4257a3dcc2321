/*
 * Tests the static CalsariaLogger through Serilog's global Log. Each test sets it up one way (a
 * file path with a buffer size, an assembly, given sinks or an HTTP endpoint), logs a few events,
 * then checks the file, the message buffer, a sink or the posted requests. The logger is static
 * and ignores a second setup, so every test calls Deinitialize in a finally block; a failed assert
 * then cannot carry its setup into the next test. Files are read through a shared-read stream
 * because the logger may still hold them open.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Calsaria.Logging;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Calsaria.Logging.Tests;

/// <summary>
/// CalsariaLogger is static: every test here ends with Deinitialize, and no other class logs.
/// </summary>
public class CalsariaLoggerTests
{
    /// <summary>
    /// Gives a new file name on each call, so separate tests and repeated runs never read each
    /// other's log; the file itself is not created here.
    /// </summary>
    private static string TempLog() => Path.Combine(Path.GetTempPath(), "calsaria_" + Guid.NewGuid().ToString("N") + ".log");

    /// <summary>
    /// FileShare.ReadWrite lets the file be read while the logger still has it open for writing.
    /// </summary>
    private static string ReadShared(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(stream).ReadToEnd();
    }

    /// <summary>
    /// Keeps the rendered text of each event, so a test can see what reached a sink passed to
    /// InitLogDefault.
    /// </summary>
    private class ListSink : ILogEventSink
    {
        public List<string> Messages = new List<string>();
        public void Emit(LogEvent logEvent) => Messages.Add(logEvent.RenderMessage());
    }

    [Fact]
    public void PathAndSizeWritesFileAndBuffersNewestMessages()
    {
        var path = TempLog();
        try
        {
            // With a buffer size of 3, four messages leave m2, m3 and m4 in the buffer, while the
            // file keeps all four.
            CalsariaLogger.InitLogDefault(path, 3);
            foreach (var m in new[] { "m1", "m2", "m3", "m4" })
                Log.Information(m);

            var file = ReadShared(path);
            // Each file line has a date, a time with milliseconds, a UTC offset, a three-letter
            // level in brackets and then the message; Multiline lets ^ and $ match each line.
            foreach (var m in new[] { "m1", "m2", "m3", "m4" })
                Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} [+-]\d\d:\d\d \[INF\] " + m + "$", RegexOptions.Multiline), file);

            var buffered = CalsariaLogger.GetBufferedMessages().ToList();
            Assert.Equal(3, buffered.Count);
            // The buffer uses a different layout from the file: a bracketed day.month.year with
            // one or two digits for day and month, and the level padded to five characters.
            Assert.Matches(@"^\[\d{1,2}\.\d{1,2}\.\d{4} \d\d:\d\d:\d\d\.\d{3}\] \[INFO \] m2$", buffered[0]);
            Assert.EndsWith("] m4", buffered[2]);

            CalsariaLogger.ClearMessagesBuffer();
            Assert.Empty(CalsariaLogger.GetBufferedMessages());
        }
        finally
        {
            CalsariaLogger.Deinitialize();
        }
    }

    [Fact]
    public void AssemblyInitWritesUnderCommonDocuments()
    {
        try
        {
            // Given an assembly instead of a path, the log goes under the common documents folder,
            // in Calsaria, the assembly name, log, assembly name plus .log; the GUID keeps older
            // text in that shared file from matching.
            CalsariaLogger.InitLogDefault(typeof(CalsariaLogger).Assembly, 10);
            var message = "assembly " + Guid.NewGuid();
            Log.Information(message);

            var expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                "Calsaria", "Calsaria.Logging", "log", "Calsaria.Logging.log");
            Assert.Contains(message, ReadShared(expected));
        }
        finally
        {
            CalsariaLogger.Deinitialize();
        }
    }

    [Fact]
    public void GivenSinksAloneReceiveEvents()
    {
        var path = TempLog();
        var sink = new ListSink();
        try
        {
            // Passing sinks replaces the default outputs, so the path gets no file and the buffer
            // gets no copy of the event.
            CalsariaLogger.InitLogDefault(path, new List<ILogEventSink> { sink });
            Log.Information("only sink");

            Assert.Contains("only sink", sink.Messages);
            Assert.False(File.Exists(path));
            Assert.DoesNotContain(CalsariaLogger.GetBufferedMessages(), m => m.EndsWith("only sink"));
        }
        finally
        {
            CalsariaLogger.Deinitialize();
        }
    }

    [Fact]
    public void HttpInitPostsBatchWithProgramAndMachineHeadersAndDeinitializeFlushes()
    {
        // Port 0 lets the system pick a free port; the probe is stopped at once so that
        // HttpListener can bind the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var uri = $"http://127.0.0.1:{port}/log/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(uri);
        listener.Start();
        var requests = new List<(string Body, string Program, string Machine)>();
        // Answers every post with 200 and records its body and both headers; the loop runs until
        // the listener is disposed.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                lock (requests)
                    requests.Add((new StreamReader(context.Request.InputStream).ReadToEnd(),
                        context.Request.Headers["X-program-name"], context.Request.Headers["X-machine-name"]));
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        });
        var message = "http " + Guid.NewGuid();
        try
        {
            CalsariaLogger.InitLogWithHttp("testProgram", uri, null);
            Log.Information(message);
        }
        finally
        {
            // The asserts below run straight after Deinitialize, with no wait, so it must flush
            // the pending batch: both the message and its own final event have to be posted by
            // then.
            CalsariaLogger.Deinitialize();
        }

        lock (requests)
        {
            Assert.Contains(requests, r => r.Body.Contains(message));
            Assert.Contains(requests, r => r.Body.Contains("Logger deinitialized"));
            // Every request, not only the first, must carry the program name given to
            // InitLogWithHttp and this machine's name.
            Assert.All(requests, r => Assert.Equal(("testProgram", Environment.MachineName), (r.Program, r.Machine)));
        }
    }

    [Fact]
    public void RaisedLogLevelDropsLowerEvents()
    {
        try
        {
            CalsariaLogger.InitLogDefault(TempLog(), 10);
            // Raising the level after setup drops lower events from then on.
            CalsariaLogger.LogLevel = LogEventLevel.Warning;
            Log.Information("dropped");
            Log.Warning("kept");

            var buffered = CalsariaLogger.GetBufferedMessages();
            Assert.Contains(buffered, m => m.EndsWith("[WARN ] kept"));
            Assert.DoesNotContain(buffered, m => m.EndsWith("dropped"));
        }
        finally
        {
            // Reset before Deinitialize because the level is static and would otherwise still hold
            // in later tests.
            CalsariaLogger.LogLevel = LogEventLevel.Information;
            CalsariaLogger.Deinitialize();
        }
    }

    [Fact]
    public void SecondInitIsIgnoredUntilDeinitialize()
    {
        var first = TempLog();
        var second = TempLog();
        try
        {
            CalsariaLogger.InitLogDefault(first, 10);
            // A second setup while one is active is ignored: events still go to the first file,
            // and the second path is never created.
            CalsariaLogger.InitLogDefault(second, 10);
            Log.Information("still first");
            Assert.Contains("still first", ReadShared(first));
            Assert.False(File.Exists(second));

            CalsariaLogger.Deinitialize();
            // Once Deinitialize has run, a new setup takes effect.
            CalsariaLogger.InitLogDefault(second, 10);
            Log.Information("now second");
            Assert.Contains("now second", ReadShared(second));
        }
        finally
        {
            CalsariaLogger.Deinitialize();
        }
    }
}
