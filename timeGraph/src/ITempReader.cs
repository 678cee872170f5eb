/*
 * A disposable temperature source: Init configures it, GetTemp reads it, and the optional bounds
 * fix the graph scale.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Force.yarTemp.timeGraph
{
    public interface ITempReader : IDisposable
    {
        bool Init(Dictionary<string, string> config);
        double GetTemp();
        double? MaxValue { get; }
        double? MinValue { get; }
    }
}
