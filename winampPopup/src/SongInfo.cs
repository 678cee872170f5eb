/*
 * Builds the two popup strings for a song file: a heading of artist and album, and a text of title
 * plus duration. MP3 files that exist are read with UltraID3Lib; their tag strings pass through a
 * code-page repair, and empty tag fields fall back to "--" or to the file name. Any other file, a
 * missing file, or an IOException while reading gives "--" and the file name with underscores
 * turned to spaces.
 */
using System;
using System.Text;

using System.IO;
using HundredMilesSoftware.UltraID3Lib;

namespace Force.yarTemp.Plugins.winampPopup
{
    public static class SongInfo
    {
        /// <summary>
        /// Pair of strings shown in a popup: Title is the first line, Text the second; ToString
        /// joins them with a space.
        /// </summary>
        public class Info
        {
            public string Title;
            public string Text;

            public Info(string title, string text)
            {
                Title = title;
                Text = text;
            }

            public override string ToString()
            {
                return Title + ' ' + Text;
            }
        }

        /// <summary>
        /// parses file name when could not find ID3 tag or file with specified name does not exist
        /// </summary>
        /// <param name="fileName">file name of requested value</param>
        /// <returns></returns>
        private static string ParseFileName(string fileName)
        {
            // For example "C:\Music\My_Song.mp3" becomes "My Song".
            string res = Path.GetFileNameWithoutExtension(fileName);
            res = res.Replace('_', ' ');
            return res;
        }

        /// <summary>
        /// retrieves info out of file
        /// </summary>
        /// <param name="fileName">file name of requested value</param>
        /// <returns>requested value</returns>
        public static Info GetInfo(string fileName)
        {
            if (fileName == null)
                return new Info("Invalid file", "");

            string ext = Path.GetExtension(fileName);

            // The extension check ignores case, so ".MP3" files are read for tags too.
            if (String.Equals(ext, ".mp3", StringComparison.OrdinalIgnoreCase) && File.Exists(fileName))
            {
                try
                {
                    UltraID3 mp3 = new UltraID3();
                    mp3.Read(fileName);

                    string artist = GetEncodedString(mp3.Artist).Trim();
                    string album = GetEncodedString(mp3.Album).Trim();

                    // Only album gives "album", only artist gives "artist/", both give
                    // "artist/album", neither gives "--".
                    string t1 = artist + '/' + album;
                    if (String.IsNullOrEmpty(artist) && String.IsNullOrEmpty(album))
                        t1 = "--";
                    else
                    {
                        if (String.IsNullOrEmpty(artist))
                            t1 = album;
                    }

                    string t2 = GetEncodedString(mp3.Title).Trim();

                    if (String.IsNullOrEmpty(t2))
                        t2 = ParseFileName(fileName);

                    // A 185-second track gives "Song (3:05)": 185 / 60 = 3 minutes and 185 % 60 =
                    // 5 seconds.
                    return new Info(t1, t2 + GetSongStringLength((int)mp3.Duration.TotalSeconds));
                }
                catch (IOException)
                {
                    return new Info("--", ParseFileName(fileName));
                }
            }
            return new Info("--", ParseFileName(fileName));
        }


        private static string GetEncodedString(string s)
        {
            // A UTF-16 unit with high byte 0 and low byte above 0x7F is a character in U+0080 to
            // U+00FF; each such byte is decoded again with Encoding.Default and the resulting unit
            // is written back in place, so single-byte code-page tag text is reinterpreted.
            byte[] b = Encoding.Unicode.GetBytes(s);
            for (int i = 0; i < b.Length / 2; i++)
            {
                int index = i * 2;
                if ((b[index + 1] == 0) && (b[index] > 0x7F))
                {
                    string ss = Encoding.Default.GetString(b, index, 1);
                    byte[] newb = Encoding.Unicode.GetBytes(ss);
                    b[index] = newb[0];
                    b[index + 1] = newb[1];
                }
            }

            return Encoding.Unicode.GetString(b);
        }

        private static string GetSongStringLength(int seconds)
        {
            return String.Format(" ({0}:{1:00})", seconds / 60, seconds % 60);
        }

    }

}
