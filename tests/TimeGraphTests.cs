/*
 * Tests BaseYtPlugin through a reader that returns queued values, and tests GraphBuilder's
 * drawing. The drawing checks count the pixels of one colour in a single column of the built
 * bitmap. The series start at a fixed date and step by whole hours, so the x positions of the
 * points stay the same on every run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using Force.yarTemp.timeGraph;
using Xunit;

public class TimeGraphTests
{
    /// <summary>
    /// Each GetTemp takes the next queued value, so the queue sets both the readings and their
    /// order. Queue.Dequeue throws when the queue is empty.
    /// </summary>
    class QueueReader : ITempReader
    {
        public readonly Queue<double> Temps = new Queue<double>();
        public bool InitResult = true;
        public bool Disposed;
        public bool Init(Dictionary<string, string> config) { return InitResult; }
        public double GetTemp() { return Temps.Dequeue(); }
        /// <summary>
        /// A maximum of 30 is reported, and no minimum is reported.
        /// </summary>
        public double? MaxValue { get { return 30; } }
        public double? MinValue { get { return null; } }
        public void Dispose() { Disposed = true; }
    }

    class QueuePlugin : BaseYtPlugin
    {
        public readonly QueueReader Reader = new QueueReader();
        public override ITempReader GetTempReader() { return Reader; }
        public override string GetShortName() { return "queue"; }
    }

    /// <summary>
    /// Returns whole seconds since 1970 in UTC, the unit of the string's time fields.
    /// </summary>
    static int UnixNow()
    {
        return (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
    }

    [Fact]
    public void TempStringHasSevenFieldsAndTheHourlyChange()
    {
        var plugin = new QueuePlugin();
        plugin.Reader.Temps.Enqueue(20.5);
        plugin.Reader.Temps.Enqueue(22);
        plugin.Reader.Temps.Enqueue(21);
        plugin.Start(null, new Dictionary<string, string>());

        // Each GetTempString takes one reading, so the three calls see 20.5, 22 and 21 in that
        // order.
        Assert.StartsWith("20.5;", plugin.GetTempString());
        Assert.StartsWith("22;", plugin.GetTempString());
        string[] fields = plugin.GetTempString().Split(';');

        Assert.Equal(7, fields.Length);
        // Field 0 is the current reading, 21. Field 2 is 21 − 20.5 = 0.5, the change since the
        // first reading. Field 3 is the highest value, 22, and field 5 the lowest, 20.5. Fields 1,
        // 4 and 6 are Unix times from the last five seconds.
        Assert.Equal(new[] { "21", "0.5", "22", "20.5" }, new[] { fields[0], fields[2], fields[3], fields[5] });
        foreach (int i in new[] { 1, 4, 6 })
            Assert.InRange(int.Parse(fields[i]), UnixNow() - 5, UnixNow());

        plugin.Stop();
        // Stop disposes the reader that the plugin obtained from GetTempReader.
        Assert.True(plugin.Reader.Disposed);
    }

    [Fact]
    public void FailedInitGivesNoString()
    {
        var plugin = new QueuePlugin();
        plugin.Reader.InitResult = false;
        plugin.Reader.Temps.Enqueue(20);
        plugin.Start(null, new Dictionary<string, string>());
        // When Init returns false, the plugin gives neither a string nor a chart.
        Assert.Null(plugin.GetTempString());
        Assert.Null(plugin.GetTempGraphImage());
    }

    [Fact]
    public void GraphImageNeedsTwoReadings()
    {
        var plugin = new QueuePlugin();
        plugin.Reader.Temps.Enqueue(20);
        plugin.Reader.Temps.Enqueue(25);
        plugin.Start(null, new Dictionary<string, string>());
        plugin.GetTempString();
        Assert.Null(plugin.GetTempGraphImage());
        // The pause gives the second reading a later time than the first. With two points, the
        // chart builds at 600 by 300.
        Thread.Sleep(20);
        plugin.GetTempString();
        Image image = plugin.GetTempGraphImage();
        Assert.Equal(new Size(600, 300), image.Size);
    }

    static List<GData> Series(DateTime start, params double[] values)
    {
        var list = new List<GData>();
        for (int i = 0; i < values.Length; i++)
            list.Add(new GData(start.AddHours(i), values[i]));
        return list;
    }

    /// <summary>
    /// Compares the full ARGB value, so alpha must match as well.
    /// </summary>
    static int CountInColumn(Bitmap bmp, int x, Color color)
    {
        int count = 0;
        for (int y = 0; y < bmp.Height; y++)
            if (bmp.GetPixel(x, y).ToArgb() == color.ToArgb()) count++;
        return count;
    }

    static readonly DateTime Start = new DateTime(2026, 1, 1);

    static Bitmap BuildMerged(bool merge)
    {
        var gb = new GraphBuilder(600, 300);
        gb.AppendData(Series(Start, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10));
        gb.AppendData(Series(Start, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20));
        // Merging is switched on after two series are in, the minimum that ArgumentErrors shows it
        // needs. The band in the Lime colour then appears in column 310, which stays free of Lime
        // without merging.
        if (merge) gb.SetGraphMerging(true, Color.Lime);
        gb.AppendData(Series(Start, 5, 6, 7, 6, 5, 6, 7, 6, 5, 6, 7), new GraphBuilder.DataParams { LineColor = Color.Blue });
        return gb.Build();
    }

    [Fact]
    public void MergedSeriesFillTheBandBetweenThem()
    {
        Assert.True(CountInColumn(BuildMerged(true), 310, Color.Lime) > 20);
        Assert.Equal(0, CountInColumn(BuildMerged(false), 310, Color.Lime));
    }

    static Bitmap BuildWithCustomLines(bool asBands)
    {
        var gb = new GraphBuilder(600, 300);
        gb.AppendData(Series(Start, 1, 3, 2, 4, 3, 5, 4, 6, 5, 7, 6));
        gb.CustomTimeLineColor = Color.Lime;
        gb.CustomLinesAsCustomBorder = asBands;
        // 2:00 and 3:30 of a 10-hour span: x = 20 + 560 * 0.2 = 132 and 20 + 560 * 0.35 = 216.
        gb.AppendCustomTimeLines(new List<DateTime> { Start.AddHours(2), Start.AddHours(3.5) });
        return gb.Build();
    }

    [Fact]
    public void CustomTimeLinesDrawAsLinesOrAsBands()
    {
        Bitmap lines = BuildWithCustomLines(false);
        Assert.True(CountInColumn(lines, 132, Color.Lime) > 100);
        // As separate lines, column 132 is drawn and column 174, between the two times, is not. As
        // a band, the space between them at 174 fills and column 300, beyond 216, stays clear.
        Assert.Equal(0, CountInColumn(lines, 174, Color.Lime));

        Bitmap bands = BuildWithCustomLines(true);
        Assert.True(CountInColumn(bands, 174, Color.Lime) > 100);
        Assert.Equal(0, CountInColumn(bands, 300, Color.Lime));
    }

    [Fact]
    public void SaveWritesPng()
    {
        string path = Path.Combine(Path.GetTempPath(), "timeGraph.jpg");
        var gb = new GraphBuilder(200, 100);
        gb.Save(new Bitmap(20, 10), path);
        // The name ends in .jpg, yet the file starts with the PNG signature, so the extension does
        // not choose the format.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new BinaryReader(File.OpenRead(path)).ReadBytes(4));
    }

    [Fact]
    public void ArgumentErrors()
    {
        var gb = new GraphBuilder(600, 300);
        // Build throws with no series. AppendData throws on null or on a single point. Merging
        // throws while only one series exists.
        Assert.Throws<ArgumentException>(() => gb.Build());
        Assert.Throws<ArgumentException>(() => gb.AppendData(null));
        Assert.Throws<ArgumentException>(() => gb.AppendData(Series(Start, 1)));
        gb.AppendData(Series(Start, 1, 2));
        Assert.Throws<ArgumentException>(() => gb.SetGraphMerging(true, Color.Lime));
    }
}
