using System;
using System.Collections.Generic;

internal static class IdleDispatcher
{
    private static bool _isAttached = false;
    private static readonly List<EventHandler> _handlers = new List<EventHandler>();
}
