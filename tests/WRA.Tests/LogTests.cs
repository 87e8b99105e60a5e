/*
 * Writes one error entry before CreateLogFile, then an error whose exception message spans two
 * lines, then a typed entry, and reads the log back. Every line must keep the bracketed time and
 * level prefix, and newlines inside a message must become a single space. Only the last three
 * lines are checked by content, since other tests in the same run may have written earlier lines.
 */
using System;
using System.Linq;
using WRA;
using Xunit;

// The program keeps its log, settings and caches in files beside the executable: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WRA.Tests
{
    public class LogTests
    {
        [Fact]
        public void EveryEntryIsOneLineTheLogTabCanRead()
        {
            WRALog.WriteError("before the window", null);
            WRALog.CreateLogFile();
            WRALog.WriteError("failed", new InvalidOperationException("first line\r\nsecond line"));
            WRALog.WriteLine("a.wotreplay", WRALog.Type.LocalCacheOK);

            string[] lines = WRALog.ReadLog().Split('\n').Where(l => l.Length > 0).ToArray();
            string[] tail = lines.Skip(lines.Length - 3).ToArray();

            Assert.All(lines, l => Assert.Matches(@"^\[[^\[\]]+\] \[[^\[\]]+\] ", l));
            Assert.EndsWith("[Error] before the window", tail[0].TrimEnd('\r'));
            Assert.Contains("[Error] failed: System.InvalidOperationException: first line second line", tail[1]);
            Assert.EndsWith("[LocalCacheOK] a.wotreplay", tail[2].TrimEnd('\r'));
        }
    }
}
