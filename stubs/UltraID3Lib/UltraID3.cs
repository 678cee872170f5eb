// Stand-in for the UltraID3Lib tag reader, which NuGet does not serve: only the members that
// winampPopup's SongInfo calls, handing the reading on to TagLibSharp.
using System;
using System.IO;

namespace HundredMilesSoftware.UltraID3Lib
{
    public class UltraID3
    {
        public string Artist { get; private set; }
        public string Album { get; private set; }
        public string Title { get; private set; }
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Absent tags read as ""; a file that is not readable as MPEG audio throws IOException.
        /// </summary>
        public void Read(string fileName)
        {
            TagLib.File file;
            try
            {
                file = TagLib.File.Create(fileName, "taglib/mp3", TagLib.ReadStyle.Average);
            }
            catch (TagLib.CorruptFileException e)
            {
                throw new IOException(e.Message, e);
            }
            catch (TagLib.UnsupportedFormatException e)
            {
                throw new IOException(e.Message, e);
            }
            using (file)
            {
                Artist = file.Tag.FirstPerformer ?? "";
                Album = file.Tag.Album ?? "";
                Title = file.Tag.Title ?? "";
                Duration = file.Properties.Duration;
            }
        }
    }
}
