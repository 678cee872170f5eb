/*
 * Checks the text that SongInfo.GetInfo builds. Tagged files give "artist/album title (m:ss)".
 * Untagged files give "-- " and the file name, with underscores as spaces and no extension, plus
 * the length only when the file reads as audio. A null path gives "Invalid file ".
 */
using System.IO;
using Force.yarTemp.Plugins.winampPopup;
using Xunit;

public class SongInfoTests
{
    /// <summary>
    /// Writes about three seconds of silent MPEG-1 Layer III frames (128 kbit/s, 44.1 kHz).
    /// </summary>
    internal static string WriteMp3(string name)
    {
        string path = Path.Combine(Path.GetTempPath(), name);
        // Only the four header bytes are set, and the rest of each frame is zero. At 1152 samples
        // a frame, 120 frames come to 120 × 1152 / 44100 ≈ 3.1 s, which is shown as (0:03).
        var frame = new byte[417];
        frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x00;
        using (var stream = File.Create(path))
            for (int i = 0; i < 120; i++)
                stream.Write(frame, 0, frame.Length);
        return path;
    }

    internal static string WriteTaggedMp3(string name, string artist, string album, string title)
    {
        string path = WriteMp3(name);
        // TagLib writes the tags into the file that WriteMp3 made. The first performer is what
        // UltraID3 reads back as the artist.
        using (var file = TagLib.File.Create(path))
        {
            file.Tag.Performers = new[] { artist };
            file.Tag.Album = album;
            file.Tag.Title = title;
            file.Save();
        }
        return path;
    }

    [Fact]
    public void TaggedMp3GivesArtistAlbumTitleAndLength()
    {
        string path = WriteTaggedMp3("tagged_song.mp3", "Some Artist", "Some Album", "Some Title");
        Assert.Equal("Some Artist/Some Album Some Title (0:03)", SongInfo.GetInfo(path).ToString());
    }

    [Fact]
    public void UntaggedOrUnreadableFilesFallBackToTheFileName()
    {
        Assert.Equal("-- My Song (0:03)", SongInfo.GetInfo(WriteMp3("My_Song.mp3")).ToString());

        string garbage = Path.Combine(Path.GetTempPath(), "Not_Audio.mp3");
        File.WriteAllText(garbage, "plain text, no MPEG frame here");
        // Text with no MPEG frame still gives the name, but without a length.
        Assert.Equal("-- Not Audio", SongInfo.GetInfo(garbage).ToString());

        Assert.Equal("-- Missing One", SongInfo.GetInfo("/nowhere/Missing_One.mp3").ToString());
        Assert.Equal("Invalid file ", SongInfo.GetInfo(null).ToString());
    }
}
