/*
 * Tests the Winamp plugin and WinampCode against a state file named by WINAMP_STATE. The file
 * holds status, playlist position, file and window-title lines describing the player. The "Winamp"
 * collection keeps these tests from running in parallel with each other, since they all share that
 * one file. Popups arrive as string arrays and are joined with spaces here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Force.yarTemp.Plugins.winampPopup;
using Xunit;

[Collection("Winamp")]
public class WinampTests
{
    internal static readonly string State = Path.Combine(Path.GetTempPath(), "winamp-state.txt");

    public WinampTests()
    {
        Environment.SetEnvironmentVariable("WINAMP_STATE", State);
    }

    /// <summary>
    /// As WinampCodeReadsTheWindow asserts, status 0 reads as stopped, 1 as playing and 3 as
    /// paused.
    /// </summary>
    internal static void Winamp(int status, int pos, string file, string title)
    {
        Ui.Write(State, "status=" + status + "\npos=" + pos + "\nfile=" + file + "\ntitle=" + title + "\n");
    }

    [Fact]
    public void PluginPrintsEachNewSongWhilePlaying()
    {
        // With no state file the player counts as not running, so the plugin starts with no song
        // and shows nothing until one plays.
        File.Delete(State);
        string tagged = SongInfoTests.WriteTaggedMp3("winamp_song.mp3", "Band", "Record", "Tune");
        var popups = new List<string>();
        var plugin = new ytPlugin();
        plugin.Start((sender, e) => { lock (popups) popups.Add(string.Join(" ", (string[])sender)); }, new Dictionary<string, string>());
        Thread.Sleep(700);
        Winamp(1, 2, tagged, "2. Tune - Winamp");
        Assert.True(Ui.WaitFor(() => popups.Count == 1));
        // Pausing and then resuming the same song raises no popup. Only the change to a new file
        // at position 3 adds the second popup.
        Winamp(3, 2, tagged, "2. Tune - Winamp [Paused]");
        Thread.Sleep(1200);
        Winamp(1, 2, tagged, "2. Tune - Winamp [Paused]");
        Thread.Sleep(1200);
        Winamp(1, 3, "/music/Next_One.ogg", "3. Next One - Winamp");
        Assert.True(Ui.WaitFor(() => popups.Count == 2));
        plugin.Stop();
        // The .ogg path does not exist, so its popup falls back to the file name with no length.
        Assert.Equal(new[] { "Band/Record Tune (0:03)", "-- Next One" }, popups);
    }

    [Fact]
    public void WinampCodeReadsTheWindow()
    {
        File.Delete(State);
        Assert.Equal(WinampCode.WinampStatus.NotRunning, WinampCode.GetStatus());
        Assert.False(WinampCode.MonitorChanges());

        Winamp(0, 1, "/music/a.mp3", "Winamp");
        Assert.Equal(WinampCode.WinampStatus.Stopped, WinampCode.GetStatus());
        Winamp(3, 1, "/music/a.mp3", "Winamp");
        Assert.Equal(WinampCode.WinampStatus.Paused, WinampCode.GetStatus());
        Winamp(1, 1, "/music/a.mp3", "1. a - Winamp");
        Assert.Equal(WinampCode.WinampStatus.Playing, WinampCode.GetStatus());
        Assert.Equal("/music/a.mp3", WinampCode.GetCurrentSong());

        // MonitorChanges is true the first time it sees a change and false on an unchanged repeat.
        // A new title, even with the same file, makes it true again.
        Assert.True(WinampCode.MonitorChanges());
        Assert.False(WinampCode.MonitorChanges());
        Winamp(1, 1, "/music/a.mp3", "1. a - Winamp [Stopped]");
        Assert.True(WinampCode.MonitorChanges());

        Winamp(1, 0, "/music/first.mp3", "Winamp");
        Assert.Equal("/music/first.mp3", WinampCode.GetCurrentSong());
        // Position 0 still gives the file, but -1 gives null.
        Winamp(1, -1, "/music/a.mp3", "Winamp");
        Assert.Null(WinampCode.GetCurrentSong());
    }

    [Fact]
    public void HotKeyShowsTheSongOrWhyThereIsNone()
    {
        string tagged = SongInfoTests.WriteTaggedMp3("hotkey_song.mp3", "Singer", "Album", "Song");
        Winamp(3, 1, tagged, "1. Song - Winamp");
        var popups = new List<string>();
        var plugin = new ytPlugin();
        plugin.Start((sender, e) => { lock (popups) popups.Add(string.Join(" ", (string[])sender)); }, new Dictionary<string, string>());
        // SetHandle and Stop both run on the UI thread, which runs the message loop.
        Ui.Run(() => { plugin.SetHandle(null); return 0; });
        Action press = () =>
        {
            // Away from the popups, so that no window of this process takes the key events.
            Ui.Xdotool("mousemove 1 1 keydown super+alt+s sleep 0.5 keyup super+alt+s");
            Thread.Sleep(300);
        };
        // The three presses come while paused on a tagged song, with no state file, and while
        // stopped. The song shows even when paused, and the other two show why there is none, next
        // to the plugin's title.
        press();
        File.Delete(State);
        press();
        Winamp(0, 1, tagged, "Winamp");
        press();
        Ui.Run(() => { plugin.Stop(); return 0; });
        Assert.Equal(new[]
        {
            "Singer/Album Song (0:03)",
            "Winamp is not running yarTemp Winamp Plugin 1.0.0.0",
            "Winamp stopped yarTemp Winamp Plugin 1.0.0.0",
        }, popups);
    }
}
