/*
 * Draws one or more GData series into a fixed-size bitmap. The caller sets properties, adds series
 * with AppendData, and may add time lines or merge two series. Build then calls Prepare, which
 * finds the shared time and value ranges and the minimum and maximum of each series. Build draws
 * the background, grid and labels, then the lines or the merged band, then the min/max markers.
 * GetX and GetY map time and value to pixels from the fields Prepare fills, so they are valid only
 * after Prepare.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Force.yarTemp.timeGraph
{
    public class GraphBuilder
    {

        /// <summary>
        /// Border is the pixel margin on each side of the plot body, where the axis labels go.
        /// </summary>
        private int _border = 20;
        private int _axisLineSize = 2;
        /// <summary>
        /// This is the fraction of the value range added as padding above and below the data. With
        /// 0.3 the axis spans 1.6 times the data range.
        /// </summary>
        private double _dataAdjust = 0.3;

        private Color _backgroundColor = Color.White;
        private Color _defaultLineColor = Color.Black;
        private Color _bodyBackgroundColor = ControlPaint.LightLight(Color.LightGray);
        private Color _bodyLineColor = Color.Gray;
        private Color _bodyAddLineColor = Color.LightGray;
        private Color _customTimeLineColor = ControlPaint.Light(Color.LightGray);

        private bool _showAvgLine = true;
        private Color _avgLineColor = Color.Orange;

        /// <summary>
        /// The first two patterns format the highlight labels; the axis patterns format the grid
        /// labels.
        /// </summary>
        private string _dataPattern = "0.0";
        private string _timePattern = "HH:mm";
        private string _dataAxisPattern = "0";
        private string _timeAxisPattern = "HH:mm";

        private bool _isInterpolate = true;


        private readonly int _width;
        private readonly int _height;

        /// <summary>
        /// These are parallel lists: entry i of the parameters styles series i, and merging uses
        /// entries 0 and 1.
        /// </summary>
        private readonly List<IList<GData>> _graphArrayData = new List<IList<GData>>();
        private readonly List<DataParams> _graphArrayDataParams = new List<DataParams>();
        private readonly List<DateTime> _graphCustomTimeLines = new List<DateTime>();

        /// <summary>
        /// When set, these replace the ranges Prepare derives from the data.
        /// </summary>
        private double? _forceMinValue;
        private double? _forceMaxValue;
        private DateTime? _forceMinTime;
        private DateTime? _forceMaxTime;

        private bool _snapTo10Mod;
        private int _additionalTimeAxisLines;

        /// <summary>
        /// These accumulate the earliest first date and the latest last date across all series.
        /// </summary>
        private DateTime _minTime = DateTime.MaxValue;
        private DateTime _maxTime = DateTime.MinValue;

        private Color _innerMergingColor = Color.Black;
        private bool _mergeTwoGraphs;

        private bool _customLinesAsCustomBorder;

        /// <summary>
        /// These are computed by Prepare and read by GetX, GetY and the draw methods.
        /// </summary>
        private double _timeRange;
        private double _allowedWidth;
        private double _allowedHeight;
        private double _minData;
        private double _maxData;
        private double _avgRange;
        private double _dataRange;
        /// <summary>
        /// These hold the overall extreme points across every series; they are used only for the
        /// highlights of a merged graph.
        /// </summary>
        private GData _minIdxValue;
        private GData _maxIdxValue;

        public bool IsInterpolate
        {
            get { return _isInterpolate; }
            set { _isInterpolate = value; }
        }

        public double? ForceMinValue
        {
            get { return _forceMinValue; }
            set { _forceMinValue = value; }
        }

        public double? ForceMaxValue
        {
            get { return _forceMaxValue; }
            set { _forceMaxValue = value; }
        }

        public DateTime? ForceMinTime
        {
            get { return _forceMinTime; }
            set { _forceMinTime = value; }
        }

        public DateTime? ForceMaxTime
        {
            get { return _forceMaxTime; }
            set { _forceMaxTime = value; }
        }

        public string DataAxisPattern
        {
            get { return _dataAxisPattern; }
            set { _dataAxisPattern = value; }
        }

        public string TimeAxisPattern
        {
            get { return _timeAxisPattern; }
            set { _timeAxisPattern = value; }
        }

        public string TimePattern
        {
            get { return _timePattern; }
            set { _timePattern = value; }
        }

        public string DataPattern
        {
            get { return _dataPattern; }
            set { _dataPattern = value; }
        }

        public bool ShowAvgLine
        {
            get { return _showAvgLine; }
            set { _showAvgLine = value; }
        }

        public Color AvgLineColor
        {
            get { return _avgLineColor; }
            set { _avgLineColor = value; }
        }

        public Color CustomTimeLineColor
        {
            get { return _customTimeLineColor; }
            set { _customTimeLineColor = value; }
        }

        public bool CustomLinesAsCustomBorder
        {
            get { return _customLinesAsCustomBorder; }
            set { _customLinesAsCustomBorder = value; }
        }

        public bool SnapTo10Mod
        {
            get { return _snapTo10Mod; }
            set { _snapTo10Mod = value; }
        }

        public int Border
        {
            get { return _border; }
            set { _border = value; }
        }

        public int AxisLineSize
        {
            get { return _axisLineSize; }
            set { _axisLineSize = value; }
        }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; }
        }

        public double DataAdjust
        {
            get { return _dataAdjust; }
            set { _dataAdjust = value; }
        }

        public Color DefaultLineColor
        {
            get { return _defaultLineColor; }
            set { _defaultLineColor = value; }
        }

        public Color BodyBackgroundColor
        {
            get { return _bodyBackgroundColor; }
            set { _bodyBackgroundColor = value; }
        }

        public Color BodyLineColor
        {
            get { return _bodyLineColor; }
            set { _bodyLineColor = value; }
        }

        public Color BodyAddLineColor
        {
            get { return _bodyAddLineColor; }
            set { _bodyAddLineColor = value; }
        }

        public int AdditionalTimeAxisLines
        {
            get
            {
                return _additionalTimeAxisLines;
            }
            set
            {
                _additionalTimeAxisLines = value;
            }
        }

        #region Public methods

        public GraphBuilder(int width, int height)
        {
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Always writes PNG data, whatever extension the file name has.
        /// </summary>
        public void Save(Bitmap bmp, string fileName)
        {
            bmp.Save(fileName, ImageFormat.Png);
        }

        public void AppendData(IList<GData> data)
        {
            AppendData(data, new DataParams());
        }

        /// <summary>
        /// Series with fewer than two points are rejected. Each series is expected in date order,
        /// because Prepare takes its first and last entries as its time span.
        /// </summary>
        public void AppendData(IList<GData> data, DataParams p)
        {
            if (data == null || data.Count < 2)
            {
                throw new ArgumentException("data");
            }
            _graphArrayData.Add(data);
            _graphArrayDataParams.Add(p);
        }

        /// <summary>
        /// There must be exactly two series when this is called. Series added afterwards are drawn
        /// as ordinary lines from index 2 onwards.
        /// </summary>
        public void SetGraphMerging(bool isMerge, Color innerColor)
        {
            if (_graphArrayData.Count != 2)
            {
                throw new ArgumentException("only 2 graphs supported");
            }
            _mergeTwoGraphs = isMerge;
            _innerMergingColor = innerColor;
        }

        /// <summary>
        /// Prepare must run first, because every coordinate depends on it. The border and grid are
        /// drawn with fast smoothing, and the curves are drawn with high-quality smoothing.
        /// </summary>
        public Bitmap Build()
        {
            if (_graphArrayData.Count == 0)
            {
                throw new ArgumentException("data");
            }
            Prepare();
            var img = new Bitmap(_width, _height);
            var gr = Graphics.FromImage(img);
            gr.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            gr.SmoothingMode = SmoothingMode.HighSpeed;
            DrawGraphBorder(gr);
            gr.SmoothingMode = SmoothingMode.HighQuality;
            if (!_mergeTwoGraphs || _graphArrayDataParams.Count > 2)
            {
                // In merge mode the first two series are drawn later as one filled band, so only
                // the rest are drawn here.
                var startIdx = _mergeTwoGraphs ? 2 : 0;


                for (var i = startIdx; i < _graphArrayData.Count; i++)
                {
                    var c = _graphArrayDataParams[i];
                    // Color.Empty in the parameters means the series uses DefaultLineColor.
                    DrawGraphLines(gr, _graphArrayData[i], c.LineColor == Color.Empty ? DefaultLineColor : c.LineColor);
                    if (c.ShowMin)
                    {
                        HighlightPoint(gr, c._minIdxValue, c.MinColor, false);
                    }
                    if (c.ShowMax)
                    {
                        HighlightPoint(gr, c._maxIdxValue, c.MaxColor, true);
                    }

                }
            }
            if (_mergeTwoGraphs)
            {
                // The merged band's markers use the overall extremes and the colours of series 0.
                // Those extremes come from all series, not just the merged pair.
                DrawMergedGraph(gr);
                if (_graphArrayDataParams[0].ShowMin)
                {
                    HighlightPoint(gr, _minIdxValue, _graphArrayDataParams[0].MinColor, false);
                }
                if (_graphArrayDataParams[0].ShowMax)
                {
                    HighlightPoint(gr, _maxIdxValue, _graphArrayDataParams[0].MaxColor, true);
                }
            }
            gr.Dispose();
            return img;
        }

        #endregion
        #region Draw methods


        /// <summary>
        /// AvgCount is the width of the moving-average window used by ConvertDataToAvgPoints.
        /// </summary>
        private const int AvgCount = 10;
        private void DrawGraphLines(Graphics g, IList<GData> data, Color c)
        {
            var points = ConvertDataToPoints(data);
            using (var pen = new Pen(c))
            {
                if (IsInterpolate)
                {
                    // Tension 0.5 draws a smoothed curve through the points; otherwise straight
                    // segments are drawn.
                    g.DrawCurve(pen, points, 0.5f);
                }
                else
                {
                    g.DrawLines(pen, points);
                }
            }

            if (ShowAvgLine)
            {
                var points2 = ConvertDataToAvgPoints(data);
                using (var pen = new Pen(AvgLineColor))
                {
                    if (IsInterpolate)
                    {
                        g.DrawCurve(pen, points2, 0.5f);
                    }
                    else
                    {
                        g.DrawLines(pen, points2);
                    }
                }
                
            }
            

        }

        /// <summary>
        /// Series 0 is taken forwards and series 1 backwards, forming one closed outline around the
        /// area between them. Example: a1,a2,a3 and b1,b2,b3 become a1,a2,a3,b3,b2,b1, which closes
        /// back to a1.
        /// </summary>
        private void DrawMergedGraph(Graphics g)
        {
            var list = new List<GData>(_graphArrayData[1]);
            list.Reverse();
            var list2 = new List<GData>(_graphArrayData[0]);
            list2.AddRange(list);

            var points = ConvertDataToPoints(list2);
            using (var brush = new SolidBrush(_innerMergingColor))
            {
                using (var pen = new Pen(DefaultLineColor))
                {
                    if (IsInterpolate)
                    {
                        g.FillClosedCurve(brush, points, FillMode.Winding, 0.5f);
                        g.DrawClosedCurve(pen, points, 0.5f, FillMode.Winding);
                    }
                    else
                    {
                        g.FillPolygon(brush, points);
                        g.DrawPolygon(pen, points);
                    }
                }
            }


        }

        private void Prepare()
        {
            // The plot body is the image minus the border on each side; for 600 by 300 with Border
            // 20 it is 560 by 260.
            _allowedWidth = _width - Border * 2;
            _allowedHeight = _height - Border * 2;

            _minData = Double.MaxValue;
            _maxData = Double.MinValue;

            var cnt = 0;

            foreach (var data in _graphArrayData)
            {
                var param = _graphArrayDataParams[cnt++];
                // Only each series' first and last dates are checked, which assumes the series is
                // sorted by date.
                if (_minTime > data[0].Date)
                {
                    _minTime = data[0].Date;
                }
                if (_maxTime < data[data.Count - 1].Date)
                {
                    _maxTime = data[data.Count - 1].Date;
                }
                param._minIdxValue.Value = double.MaxValue;
                param._maxIdxValue.Value = double.MinValue;

                foreach (var gData in data)
                {
                    // One pass tracks both the overall extremes and the extremes of this series.
                    if (gData.Value < _minData)
                    {
                        _minData = gData.Value;
                        _minIdxValue = gData;
                    }
                    if (gData.Value > _maxData)
                    {
                        _maxData = gData.Value;
                        _maxIdxValue = gData;
                    }
                    if (gData.Value < param._minIdxValue.Value)
                    {
                        param._minIdxValue = gData;
                    }
                    if (gData.Value > param._maxIdxValue.Value)
                    {
                        param._maxIdxValue = gData;
                    }

                }
            }
            // Forced limits are applied after the scan, so they win over the data even when data
            // falls outside them.
            if (_forceMinValue.HasValue) _minData = _forceMinValue.Value;
            if (_forceMaxValue.HasValue) _maxData = _forceMaxValue.Value;
            if (_forceMinTime.HasValue) _minTime = _forceMinTime.Value;
            if (_forceMaxTime.HasValue) _maxTime = _forceMaxTime.Value;

            _timeRange = _maxTime.Subtract(_minTime).TotalSeconds;
            _avgRange = _maxData - _minData;
            // A flat series would make the range zero and divide by zero in GetY, so 1 is used
            // instead.
            if (_avgRange == 0)
            {
                _avgRange = 1;
            }
            // Example: min 10, max 30, DataAdjust 0.3 gives _avgRange 20 and _dataRange 32, so the
            // axis runs from 4 to 36.
            _dataRange = _avgRange * (1 + DataAdjust * 2);

        }

        /// <summary>
        /// Draws a 5-pixel dot at the point and labels it with its value and time. The label goes
        /// above the dot for a maximum and below it for a minimum.
        /// </summary>
        private void HighlightPoint(Graphics g, GData data, Color color, bool isUp)
        {
            var p = GetPoint(data);
            using (var b = new SolidBrush(color))
            {
                g.FillEllipse(b, p.X - 2.5f, p.Y - 2.5f, 5, 5);
                var f = GetFont();
                var str = data.Value.ToString(_dataPattern) + " (" + data.Date.ToString(_timePattern) + ")";
                var measure = g.MeasureString(str, f);
                var ypos = isUp ? -measure.Height - 2 : 4d;
                // The label is centred on the dot and then clamped into the image. Example: width
                // 600, an 80-pixel label at X 590 starts at 551, overflows, and is moved to 520.
                var xpos = p.X - measure.Width / 2 + 1;
                if (xpos < 0) xpos = 0;
                if (xpos + measure.Width >= _width) xpos = _width - measure.Width;
                g.DrawString(str, f, b, xpos, (float)(p.Y + ypos));
                f.Dispose();
            }

        }

        /// <summary>
        /// Layers are drawn in order: image background, plot body, optional custom bands under the
        /// grid, outline, time grid, value grid, then custom lines on top when bands are off.
        /// </summary>
        private void DrawGraphBorder(Graphics g)
        {
            using (var b = new SolidBrush(BackgroundColor))
            {
                g.FillRectangle(b, 0, 0, _width, _height);
            }

            using (Brush b = new SolidBrush(BodyBackgroundColor))
            {
                g.FillRectangle(b, Border, Border, _width - Border * 2, _height - Border * 2);
            }

            if (CustomLinesAsCustomBorder)
            {
                DrawCustomTimeLinesAsBorder(g);
            }


            using (var p = new Pen(BodyLineColor, 1))
            {
                g.DrawRectangle(p, Border, Border, _width - Border * 2, _height - Border* 2);
            }

            using (var p = new Pen(BodyLineColor, 1))
            {
                using (var p2 = new Pen(BodyAddLineColor, 1))
                {
                    using (Brush b = new SolidBrush(BodyLineColor))
                    {
                        // timeDelta is the spacing between labelled time lines in hours; its
                        // default is one hour.
                        var timeDelta = 1d;

                        if (_width/_timeRange/3600 < 60)
                        {
                            // This is the number of hours covered by 60 pixels. Example: width 600
                            // over 24 hours gives 2.4, which rounds to 2-hour ticks.
                            timeDelta = 60d/_width*_timeRange/3600;
                            // Spacings of an hour or more round to whole hours; shorter ones round
                            // to whole minutes.
                            if (timeDelta >= 1) timeDelta = Math.Round(timeDelta);
                            else timeDelta = Math.Round(timeDelta * 60) / 60;
                            // Rounding to zero minutes is replaced by one minute, expressed in
                            // hours.
                            if (timeDelta == 0) timeDelta = 0.01666666666666666666666666666667;
                            // Spacings beyond a day round to whole days.
                            if (timeDelta > 24) timeDelta = Math.Round(timeDelta / 24) * 24;
                        }

                        var j = _minTime;

                        // Ticks align to whole hours, starting one step after the hour containing
                        // _minTime.
                        j = new DateTime(j.Year, j.Month, j.Day, j.Hour, 0, 0).AddHours(timeDelta);
                        // Daily ticks start at midnight of the first day; ticks before _minTime
                        // are skipped in the loop.
                        if (timeDelta >= 24) j = new DateTime(_minTime.Year, _minTime.Month, _minTime.Day, 0, 0, 0);
                        var monthGraph = false;
                        // Spacings of 400 hours or more switch to monthly ticks from the first of
                        // the month. Example: 720 hours steps one month at a time.
                        if (timeDelta >= 400)
                        {
                            monthGraph = true;
                            j = new DateTime(_minTime.Year, _minTime.Month, 1, 0, 0, 0);
                        }

                        while (j <= _maxTime)
                        {
                            // Ticks before the range still advance j but are not drawn.
                            if (j >= _minTime)
                            {
                                var x = GetX(j);
                                g.DrawLine(p, new PointF(x, Border),
                                           new PointF(x, _height - Border + AxisLineSize));
                                var f = GetFont();
                                var str = j.ToString(_timeAxisPattern);
                                var measure = g.MeasureString(str, f);

                                g.DrawString(str, f, b,
                                             x - measure.Width / 2,
                                             _height - Border + 1 + AxisLineSize);
                                f.Dispose();
                                for (var i = 0; i < AdditionalTimeAxisLines; i++)
                                {
                                    // Subdivision lines split the interval before this tick into
                                    // AdditionalTimeAxisLines + 1 parts. Example: 3 lines with a
                                    // 2-hour step fall 0.5, 1 and 1.5 hours before the tick. Lines
                                    // at or left of the body edge are skipped.
                                    var xx = GetX(j.AddHours(-timeDelta * ((i + 1d) / (AdditionalTimeAxisLines + 1d))));
                                    if (xx > Border + 1)
                                    {
                                        g.DrawLine(p2, new PointF(xx, Border + 1),
                                               new PointF(xx, _height - Border - 1));
                                    }
                                }
                            }
                            // The month step is whole months, at least one.
                            j = monthGraph ? j.AddMonths((int)Math.Max(timeDelta / 24 / 30, 1)) : j.AddHours(timeDelta);
                        }
                        // After the loop, j is the first tick past _maxTime, so this fills in the
                        // subdivisions of the last partial interval that lie before _maxTime.
                        for (var i = 0; i < AdditionalTimeAxisLines; i++)
                        {
                            var xx = j.AddHours(-timeDelta * ((i + 1d) / (AdditionalTimeAxisLines + 1d)));
                            if (xx >= _maxTime)
                            {
                                continue;
                            }
                            var x = GetX(xx);
                            g.DrawLine(p2, new PointF(x, Border + 1),
                                       new PointF(x, _height - Border - 1));
                        }

                        // data
                        if (SnapTo10Mod)
                        {
                            // The value step reuses timeDelta. With snapping, the step is a power
                            // of ten about one tenth of the range. Example: 32 gives log10 1.505,
                            // minus 1, rounded to 1, so the step is 10.
                            timeDelta = Math.Log10(_dataRange);
                            timeDelta -= 1;
                            timeDelta = Math.Pow(10, Math.Round(timeDelta));
                        }
                        else
                        {
                            timeDelta = 1;
                        }
                        if (timeDelta < 1) timeDelta = 1;
                        var increment = timeDelta;

                        // The step grows by its starting size until grid lines are at least 20
                        // pixels apart. Example: 260 pixels over a range of 32 is 8.1 pixels per
                        // unit, so steps 1 and 2 are too small and 3 is used.
                        while (_allowedHeight / _dataRange * timeDelta < 20)
                        {
                            timeDelta += increment;
                        }

                        var curY = _minData - _avgRange * DataAdjust;
                        // The first line is the lowest multiple of the step at or above the bottom
                        // of the axis. Example: bottom 4 with step 3 starts at 6.
                        curY = Math.Ceiling(curY / timeDelta) * timeDelta;

                        while (curY <= _maxData + _avgRange * DataAdjust)
                        {
                            var y = GetY(curY);
                            // The zero line gets a second stroke one pixel higher so it stands
                            // out.
                            if (curY == 0)
                            {
                                g.DrawLine(p, new PointF(Border - AxisLineSize, y - 1),
                                           new PointF(_width - Border, y - 1));
                            }
                            g.DrawLine(p, new PointF(Border - AxisLineSize, y), new PointF(_width - Border, y));
                            var f = GetFont();
                            var str = curY.ToString(_dataAxisPattern);
                            var measure = g.MeasureString(str, f);
                            // Value labels are right-aligned in the left margin and centred
                            // vertically on their line.
                            g.DrawString(str, f, b,
                                         Border - measure.Width - 1 - AxisLineSize,
                                         y - measure.Height / 2);
                            f.Dispose();
                            curY += timeDelta;
                        }
                    }
                }
            }
            if (!CustomLinesAsCustomBorder)
                DrawCustomTimeLines(g);
        }

        /// <summary>
        /// This relies on ascending order: the first entry at or past _maxTime ends the loop.
        /// </summary>
        private void DrawCustomTimeLines(Graphics g)
        {
            using (var cp = new Pen(CustomTimeLineColor))
            {
                foreach (var customTimeLine in _graphCustomTimeLines)
                {
                    if (customTimeLine <= _minTime)
                        continue;
                    if (customTimeLine >= _maxTime)
                        break;
                    var x = GetX(customTimeLine);
                    g.DrawLine(cp, new PointF(x, Border + 1), new PointF(x, _height - Border - 1));
                }
            }
        }

        /// <summary>
        /// The list is read as consecutive start/end pairs, each clamped to the time range and
        /// filled as a band over the full plot height.
        /// </summary>
        private void DrawCustomTimeLinesAsBorder(Graphics g)
        {
            using (Brush b = new SolidBrush(CustomTimeLineColor))
            {
                for (int i = 0; i < _graphCustomTimeLines.Count; i += 2)
                {
                    var startTime = _graphCustomTimeLines[i];
                    var endTime = _graphCustomTimeLines[i + 1];
                    if (startTime <= _minTime)
                    {
                        startTime = _minTime;
                    }
                    if (endTime >= _maxTime)
                    {
                        endTime = _maxTime;
                    }

                    g.FillRectangle(b, GetX(startTime), Border + 1, GetX(endTime) - GetX(startTime), _height - Border * 2);
                }
            }
        }

        public void AppendCustomTimeLines(List<DateTime> customTimeLines)
        {
            _graphCustomTimeLines.AddRange(customTimeLines);
        }

        #endregion

        #region private methods

        /// <summary>
        /// A new 8-pixel font is made on each call, and each caller disposes it.
        /// </summary>
        private static Font GetFont()
        {
            return new Font("Verdana", 8, FontStyle.Regular, GraphicsUnit.Pixel);
        }

        private float GetX(DateTime d)
        {
            // Example: with Border 20, width 560 and a 24-hour range, a point 12 hours after
            // _minTime maps to 20 + 0.5 × 560 = 300.
            return (float)(Border + d.Subtract(_minTime).TotalSeconds / _timeRange * _allowedWidth);
        }

        private float GetY(double data)
        {
            // The data midpoint maps to the body centre, and _dataRange covers the full body
            // height. Example: min 10, max 30, adjust 0.3 on a 300-pixel image maps 4 to Y 280, 20
            // to 150, and 36 to 20.
            return (float)(_height - Border - (((-_avgRange / 2) + (data - _minData)) / _dataRange + 0.5) * _allowedHeight);
        }

        private PointF GetPoint(GData gData)
        {
            return new PointF(GetX(gData.Date), GetY(gData.Value));
        }

        private PointF[] ConvertDataToPoints(ICollection<GData> data)
        {
            var points = new PointF[data.Count];
            var cnt = 0;
            foreach (var gData in data)
            {
                points[cnt++] = GetPoint(gData);
            }
            return points;
        }

        /// <summary>
        /// Each point averages a window from j+5 down to j−4, clipped at the ends of the series.
        /// Example: at j=0 only indices 0 to 5 exist, so six values are averaged. The count is
        /// never zero because the window always includes j.
        /// </summary>
        private PointF[] ConvertDataToAvgPoints(IList<GData> data)
        {
            var points = new PointF[data.Count];
            for (var j = 0; j < data.Count; j++)
            {
                var sum = 0d;
                var c = 0;
                for (var i = 0; i < AvgCount; i++)
                {
                    var idx = j - i + AvgCount / 2; 
                    if (idx >= 0 && idx < data.Count)
                    {
                        sum += data[idx].Value;
                        c++;
                    }
                }
                sum /= c;
                points[j] = new PointF(GetX(data[j].Date), GetY(sum));
            }
            return points;
        }

        #endregion


        /// <summary>
        /// Holds the style of one series. Prepare stores that series' extreme points here, and
        /// Build reads them for the min/max markers.
        /// </summary>
        public class DataParams
        {
            public Color LineColor = Color.Empty;
            public bool ShowMax = true;
            public bool ShowMin = true;

            /// <summary>
            /// The sentinel values make the first real point replace them.
            /// </summary>
            internal GData _minIdxValue = new GData(DateTime.MinValue, double.MaxValue);
            internal GData _maxIdxValue = new GData(DateTime.MinValue, double.MinValue);
            public Color MaxColor = Color.Red;
            public Color MinColor = Color.Blue;
        }
    }
}
