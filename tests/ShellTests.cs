/*
 * Each test runs the shell entry point, either Program's non-public static Main through reflection
 * or DesignTool.RunMathin, on a background thread. Console input is swapped for a scripted reader
 * and output for a StringWriter. Shell first writes a temp script defining twice, feeds the given
 * lines, and waits until the reader runs dry before returning the captured text for substring
 * assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using TALDEREN.VM;
using Xunit;

public class ShellTests
{
    /// <summary>
    /// Once its queue is empty, Feed signals Drained and blocks forever instead of returning null,
    /// so the shell thread parks rather than ending; being a background thread, it does not keep
    /// the process alive.
    /// </summary>
    class Feed : TextReader
    {
        readonly Queue<string> lines;
        public readonly ManualResetEvent Drained = new ManualResetEvent(false);

        public Feed(string[] lines) { this.lines = new Queue<string>(lines); }

        public override string ReadLine()
        {
            if (lines.Count > 0) return lines.Dequeue();
            Drained.Set();
            Thread.Sleep(Timeout.Infinite);
            return null;
        }
    }

    static readonly MethodInfo Main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

    static string Shell(Action<string> start, params string[] lines)
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, "function twice(x) { return x * 2; }");
        var feed = new Feed(lines);
        var output = new StringWriter();
        Console.SetIn(feed);
        Console.SetOut(output);
        new Thread(() => start(path)) { IsBackground = true }.Start();
        // Waits at most 60 seconds for every line to be consumed; on timeout the assertion fails
        // with the output so far as its message.
        Assert.True(feed.Drained.WaitOne(60000), output.ToString());
        return output.ToString();
    }

    [Fact]
    public void ProgramEvaluatesLinesInGlobalScopeWithCache()
    {
        // v is declared on the first line and read on the last ("after 42"), so lines must share
        // global scope. Two saves to 'k' both give true, the later value 2 wins, and unknown key
        // 'x' gives null.
        var output = Shell(path => Main.Invoke(null, new object[] { new[] { path } }),
            "var v = twice(21)",
            "throw 'got ' + SaveCached('k', 1) + SaveCached('k', 2) + ' ' + GetCached('k') + ' ' + GetCached('x')",
            "nosuch",
            "throw 'short ' + SaveCached('one') + ' ' + SaveCached() + ' ' + GetCached()",
            "throw 'after ' + v");
        Assert.Contains("got truetrue 2 null", output);
        Assert.Contains("ReferenceError: nosuch is not defined", output);
        // Calls with too few arguments don't throw: one argument saves (true), none gives false,
        // and GetCached() gives null.
        Assert.Contains("short true false null", output);
        Assert.Contains("after 42", output);
    }

    [Fact]
    public void ProgramWithoutScriptReturnsSilently()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Main.Invoke(null, new object[] { new string[0] });
        Main.Invoke(null, new object[] { new[] { "/no/such.js" } });
        Assert.Equal("", output.ToString());
    }

    [Fact]
    public void DesignToolRunsScriptThenShell()
    {
        // Runs on the test thread, so a missing script must make RunMathin return without entering
        // the shell.
        new DesignTool().RunMathin("/no/such.js");
        var output = Shell(path => new DesignTool().RunMathin(path), "throw 'r=' + twice(4)", "nosuch", "throw 'went on'");
        Assert.Contains("r=8", output);
        Assert.Contains("ReferenceError: nosuch is not defined", output);
        Assert.Contains("went on", output);
    }
}
