using System;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Calls each added handler again and again on the UI thread, a few milliseconds apart, until it
/// is removed; it drives the popups' slide animations.
/// </summary>
internal static class IdleDispatcher
{
    private static bool _isAttached = false;
    private static readonly List<EventHandler> _handlers = new List<EventHandler>();
    private static Timer _timer;

    /// <summary>
    /// Called on the UI thread of the control, whose message loop then runs the handler.
    /// </summary>
    internal static void Add(Control control, EventHandler handler)
    {
        if (!_handlers.Contains(handler))
            _handlers.Add(handler);
        if (_isAttached)
            return;
        if (_timer == null)
        {
            _timer = new Timer();
            _timer.Interval = 5;
            _timer.Tick += OnTick;
        }
        _timer.Start();
        _isAttached = true;
    }

    internal static void Remove(EventHandler handler)
    {
        _handlers.Remove(handler);
    }

    private static void OnTick(object sender, EventArgs e)
    {
        // A copy, as a handler may remove itself while called.
        foreach (EventHandler handler in _handlers.ToArray())
            handler(sender, e);
        if (_handlers.Count == 0)
        {
            _timer.Stop();
            _isAttached = false;
        }
    }
}
