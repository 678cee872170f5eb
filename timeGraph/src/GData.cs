/*
 * A timestamped point with a double value, used throughout the graphing code.
 */
using System;

namespace Force.yarTemp.timeGraph
{
    public class GData : BaseGData<double>
    {
        public GData(DateTime date, double value)
            : base(date, value)
        {
        }
    }
}
