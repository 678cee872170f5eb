/*
 * Tests the network-share plugin and NSEnumerator. Each test points NETAPI32_OPEN_FILES at a temp
 * file whose lines, written as id, tab, user, tab, path, are the open files that the enumeration
 * is expected to report. The plugin test lets the timer run. The enumerator test calls the private
 * pass by reflection, so it can count passes exactly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Force.yarTemp.Plugins.networkSharePopup;
using Xunit;

public class NetworkShareTests
{
    static readonly string OpenFiles = Path.Combine(Path.GetTempPath(), "netapi32-open-files.txt");

    public NetworkShareTests()
    {
        Environment.SetEnvironmentVariable("NETAPI32_OPEN_FILES", OpenFiles);
    }

    /// <summary>
    /// Ui.Write swaps the whole file in, so a poll never sees half a list. The final newline ends
    /// the last line.
    /// </summary>
    static void List(params string[] lines)
    {
        Ui.Write(OpenFiles, string.Join("\n", lines) + "\n");
    }

    [Fact]
    public void PluginReportsOpenedClosedAndBriefFiles()
    {
        List("1\talice\t/srv/a.txt");
        var popups = new List<string>();
        var plugin = new ytPlugin();
        plugin.Start((sender, e) =>
        {
            var args = (object[])sender;
            lock (popups) popups.Add(args[0] + " " + args[1]);
        }, new Dictionary<string, string> { { "refreshtime", "100" } });
        plugin.SetHandle(null);
        Thread.Sleep(600);
        List("1\talice\t/srv/a.txt", "2\tbob\t/srv/b doc.txt");
        Thread.Sleep(600);
        List("2\tbob\t/srv/b doc.txt");
        Thread.Sleep(600);
        // Stopping before carol appears keeps her out of the popups, since no pass runs after
        // Stop.
        plugin.Stop();
        List("3\tcarol\t/srv/c.txt");
        Thread.Sleep(600);
        Assert.Equal(new[] { "+ bob /srv/b doc.txt", "- alice /srv/a.txt" }, popups);
    }

    [Fact]
    public void EnumeratorRules()
    {
        var changes = new List<string>();
        var enumerator = new NSEnumerator();
        MethodInfo poll = typeof(NSEnumerator).GetMethod("Enum", BindingFlags.NonPublic | BindingFlags.Instance);
        Action pass = () => poll.Invoke(enumerator, new object[] { true });

        // Files open at start raise nothing, in the two silent passes or after.
        List("1\talice\t/a", "2\tbob\t/b");
        // A first delay of int.MaxValue ms keeps the timer from firing during the test, so only
        // the explicit passes run.
        enumerator.Start((status, f) => changes.Add(status + " " + f.ID + " " + f.UserName + " " + f.FileName), int.MaxValue);
        pass();
        Assert.Empty(changes);

        // A new file is reported as opened on the second pass that sees it.
        List("1\talice\t/a", "2\tbob\t/b", "3\tcarol\t/c");
        pass();
        Assert.Empty(changes);
        pass();
        Assert.Equal(new[] { "Opened 3 carol /c" }, changes);

        // Gone before that second pass, it was started and stopped; gone after, it is closed.
        List("1\talice\t/a", "3\tcarol\t/c", "4\tdan\t/d");
        // This pass finds bob gone after he was confirmed, which raises Closed. Dan is new, so he
        // is only pending. The next pass finds dan gone while he is still pending, which raises
        // StartedAndStopped.
        pass();
        List("1\talice\t/a", "3\tcarol\t/c");
        pass();
        Assert.Equal(new[] { "Opened 3 carol /c", "Closed 2 bob /b", "StartedAndStopped 4 dan /d" }, changes);

        // A failed enumeration changes nothing.
        File.Delete(OpenFiles);
        // With the list file deleted, the enumeration fails. Files 1 and 3 therefore stay known
        // and raise nothing when the same list returns.
        pass();
        List("1\talice\t/a", "3\tcarol\t/c");
        pass();
        Assert.Equal(3, changes.Count);
        enumerator.Stop();
    }

    /// <summary>
    /// As the cases show, showclosed is false only for "false" and "0", and any other text gives
    /// true. A refreshtime that is not a number, or that is too large for an int, falls back to
    /// 600.
    /// </summary>
    [Theory]
    [InlineData("showclosed", "false", "_showClosed", false)]
    [InlineData("showclosed", "0", "_showClosed", false)]
    [InlineData("showclosed", "7", "_showClosed", true)]
    [InlineData("showclosed", "no", "_showClosed", true)]
    [InlineData("refreshtime", "250", "_refreshTime", 250)]
    [InlineData("refreshtime", "fast", "_refreshTime", 600)]
    [InlineData("refreshtime", "99999999999", "_refreshTime", 600)]
    public void ConfigParsing(string key, string text, string field, object expected)
    {
        var plugin = new ytPlugin();
        plugin.Start(null, new Dictionary<string, string> { { key, text } });
        Assert.Equal(expected, typeof(ytPlugin).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin));
    }
}
