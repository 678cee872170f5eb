/*
 * Base for a temperature plugin. A subclass supplies the reader, Start configures it, and
 * GetTempString takes readings and returns them as a semicolon-separated record. Each reading
 * updates a running minimum and maximum and goes into a one-hour queue and a one-day queue.
 * GetTempDiff trims both queues; the hour queue gives the change over the last hour, and the day
 * queue keeps the minimum and maximum to the last day. GetTempGraphImage draws the day queue with
 * GraphBuilder. Start must run before GetTempString, and a graph appears only after two readings
 * have been queued.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Force.yarTemp.timeGraph
{
    public abstract class BaseYtPlugin
    {
        #region Abstract methods

        public abstract ITempReader GetTempReader();

        public abstract string GetShortName();

        #endregion
        private bool _isValid;
        private ITempReader _tempReader;

        public void SetHandle(Form mainForm)
        {

        }

        public void Start(EventHandler popupRef, Dictionary<string, string> config)
        {
            _tempReader = GetTempReader();
            if (!_tempReader.Init(config))
            {
                return;
            }
            // Readings are allowed only when Init succeeded; otherwise GetTempString returns null
            // for every call.
            _isValid = true;
        }

        public void Stop()
        {
            // The reader exists once Start has run, whether or not Init succeeded, so Stop
            // disposes it in both cases.
            if (_tempReader != null)
            {
                _tempReader.Dispose();
            }
        }

        /// <summary>
        /// These are seeded with opposite extremes so the first reading replaces both minimum and
        /// maximum.
        /// </summary>
        private DateTime _minDate = DateTime.MaxValue;
        private DateTime _maxDate = DateTime.MinValue;
        private double _minValue = Double.MaxValue;
        private double _maxValue = Double.MinValue;

        /// <summary>
        /// Both queues receive every reading in time order, so their heads are always the oldest
        /// entries.
        /// </summary>
        private readonly Queue<GData> _logTempHour = new Queue<GData>();
        private readonly Queue<GData> _logTempDay = new Queue<GData>();

        public string GetTempString()
        {
            if (!_isValid)
            {
                return null;
            }
            var newTemp = _tempReader.GetTemp();
            if (newTemp < _minValue)
            {
                _minValue = newTemp;
                _minDate = DateTime.UtcNow;
            }
            if (newTemp > _maxValue)
            {
                _maxValue = newTemp;
                _maxDate = DateTime.UtcNow;
            }

            // Fields are the current value, now in Unix seconds, the hourly change, max, max time,
            // min and min time. Arguments are evaluated left to right, so GetTempDiff runs first
            // and may rebuild min/max before they are read. Invariant culture keeps '.' as the
            // decimal separator.
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0};{1};{2};{3};{4};{5};{6}",
                newTemp,
                (int)DateTime.UtcNow.Subtract(new DateTime(1970,1,1)).TotalSeconds,
                GetTempDiff(newTemp),
                _maxValue,
                (int) _maxDate.Subtract(new DateTime(1970, 1, 1)).TotalSeconds,
                _minValue,
                (int)_minDate.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
        }

        /// <summary>
        /// Returns the current reading minus the oldest reading no more than an hour old. Example:
        /// readings of 20.0 at minute 0, 21.0 at minute 30 and 22.5 now at minute 70. The first is
        /// dropped as older than an hour, so the result is 22.5 − 21.0 = 1.5. The very first call
        /// returns 0.
        /// </summary>
        private double GetTempDiff(double curTemp)
        {
            _logTempHour.Enqueue(new GData(DateTime.UtcNow, curTemp));
            _logTempDay.Enqueue(new GData(DateTime.UtcNow, curTemp));
            var needSearchMinMax = false;
            // Peek cannot run on an empty queue here because the entry just enqueued is younger
            // than a day and stops the loop.
            while (true)
            {
                var data = _logTempDay.Peek();
                var now = DateTime.UtcNow;
                var diff = now.Subtract(data.Date);
                if (diff.TotalDays >= 1)
                {
                    _logTempDay.Dequeue();
                    // Exact comparison works because min and max were copied from these same
                    // readings. Dropping the reading that holds either extreme forces a rescan.
                    if (data.Value == _minValue|| data.Value == _maxValue)
                    {
                        needSearchMinMax = true;
                    }
                }
                else
                {
                    break;
                }
            }
            if (needSearchMinMax)
            {
                // The rescan covers only entries still in the day window, including the new
                // reading.
                _minValue = Double.MaxValue;
                _maxValue = Double.MinValue;
                foreach (var gData in _logTempDay)
                {
                    if (gData.Value < _minValue)
                    {
                        _minValue = gData.Value;
                        _minDate = gData.Date;
                    }
                    if (gData.Value > _maxValue)
                    {
                        _maxValue = gData.Value;
                        _maxDate = gData.Date;
                    }
                }
            }
            while (true)
            {
                var data = _logTempHour.Peek();
                if (DateTime.UtcNow.Subtract(data.Date).TotalHours > 1)
                {
                    _logTempHour.Dequeue();
                }
                else
                {
                    return curTemp - data.Value;
                }
            }

        }

        /// <summary>
        /// Returns null until two readings exist, because GraphBuilder rejects shorter series. The
        /// reader's bounds fix the vertical scale, and DataAdjust 0 removes padding. Dates are
        /// shifted to local time for the axis labels.
        /// </summary>
        public Image GetTempGraphImage()
        {
            if (_logTempDay.Count < 2)
            {
                return null;
            }
            var gb = new GraphBuilder(600, 300);
            gb.ForceMaxValue = _tempReader.MaxValue;
            gb.ForceMinValue = _tempReader.MinValue;
            gb.DataAdjust = 0;
            gb.ShowAvgLine = false;
            var list = new List<GData>();
            foreach (var gData in _logTempDay.ToArray())
            {
                list.Add(new GData(gData.Date.ToLocalTime(), gData.Value));
            }
            gb.AppendData(list);
            return gb.Build();
        }

        public int GetPluginVersion()
        {
            return 1;
        }
    }
}
