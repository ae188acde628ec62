/*
 * Tests CustomExceptionHandler.HandleException and its ErrorAction flags: LogOnly writes an event
 * log entry and appends the error to a log file under the application data folder, Rethrow throws
 * the error, a SecurityException found inside the error is thrown in its place, and
 * DoNotLogException and thread aborts leave the log empty. Each test instance points the two Mono
 * environment variables at its own temporary folder in the constructor, and Dispose clears them
 * and deletes the folder. The helpers read the log file and the event entries back as text, giving
 * empty text when nothing was written.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZenreZo;

namespace Tests
{
    /// <summary>
    /// The error handler with actions that open no message box. Mono keeps event log entries as
    /// files under the folder MONO_EVENTLOG_TYPE names, and takes the application data folder from
    /// XDG_CONFIG_HOME; both point into a folder of the test's own.
    /// </summary>
    public class CustomExceptionHandlerTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each test instance gets a folder
        /// of its own.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _events;
        private readonly string _logPath;

        public CustomExceptionHandlerTests()
        {
            _events = Path.Combine(_folder, "events");
            // Where the handler must write its log once XDG_CONFIG_HOME points at the test folder.
            _logPath = Path.Combine(_folder, "Torlaro", "WordAddinException.log");
            // Environment variables are process-wide, so they are set here before any handler call
            // in the test runs.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + _events);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
        }

        public void Dispose()
        {
            // Passing null removes each variable so later tests see the normal settings.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            // The folder exists only if the handler wrote something.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private string LogFile()
        {
            // A missing log file reads as empty, which the tests that expect nothing to be logged
            // compare against.
            return File.Exists(_logPath) ? File.ReadAllText(_logPath) : string.Empty;
        }

        private string EventEntries()
        {
            // Joins every entry file under the event folder; the tests only use Contains, so file
            // order does not matter.
            return Directory.Exists(_events) ? string.Concat(Directory.GetFiles(_events, "*", SearchOption.AllDirectories).Select(File.ReadAllText)) : string.Empty;
        }

        [Fact]
        public void LogOnlyWritesTheEventLogEntryAndAppendsToTheLogFile()
        {
            CustomExceptionHandler.HandleException("Saving the letter failed", new InvalidOperationException("Disk full"), ErrorAction.LogOnly);
            // The overload without a message is tested beside the one with a message.
            CustomExceptionHandler.HandleException(new InvalidOperationException("Disk still full"), ErrorAction.LogOnly);

            Assert.Contains("Saving the letter failed", EventEntries());
            string log = LogFile();
            // With a message the log holds "Error: <message>", a blank line and "Details: "
            // followed by the exception's text; without one, as below, the exception's text goes
            // straight after "Error: ".
            Assert.Contains("Error: Saving the letter failed" + Environment.NewLine + Environment.NewLine + "Details: System.InvalidOperationException: Disk full", log);
            Assert.Contains("Error: System.InvalidOperationException: Disk still full", log);
        }

        [Fact]
        public void RethrowThrowsAndSecurityOrDoNotLogErrorsAreNotLogged()
        {
            InvalidOperationException error = new InvalidOperationException("Disk full");
            Assert.Same(error, Assert.Throws<InvalidOperationException>(() => CustomExceptionHandler.HandleException("Saving failed", error, ErrorAction.Rethrow | ErrorAction.LogOnly)));
            Assert.Contains("Disk full", LogFile());
            // Removes the log so that the empty check at the end covers only the two later calls.
            File.Delete(_logPath);

            // The security error inside is thrown in place of the one given.
            SecurityException denied = new SecurityException("No access to this matter");
            Assert.Same(denied, Assert.Throws<SecurityException>(() => CustomExceptionHandler.HandleException("Opening failed", new Exception("Failed", denied), ErrorAction.Rethrow | ErrorAction.LogOnly)));
            CustomExceptionHandler.HandleException(new DoNotLogException("Cancelled"), ErrorAction.LogOnly);
            // Neither the security error nor the DoNotLogException wrote to the log.
            Assert.Equal(string.Empty, LogFile());
        }

        [Fact]
        public void AThreadAbortIsIgnored()
        {
            bool returned = false;
            // Set inside the try block, so the abort below is only sent once the thread can catch
            // it.
            ManualResetEvent waiting = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                try
                {
                    waiting.Set();
                    Thread.Sleep(Timeout.Infinite);
                }
                catch (ThreadAbortException abort)
                {
                    // Even with the Rethrow flag the handler returns normally here; the runtime
                    // still raises the abort again when the catch block ends, which ends the
                    // thread.
                    CustomExceptionHandler.HandleException("Cancelled", abort, ErrorAction.Rethrow | ErrorAction.LogOnly);
                    returned = true;
                }
            });
            thread.Start();
            waiting.WaitOne();
            thread.Abort();
            // Join makes the thread's write to returned visible before it is checked.
            thread.Join();

            Assert.True(returned);
            Assert.Equal(string.Empty, LogFile());
        }
    }
}
