using System;
using System.Collections.Generic;
using Valrarix.Aktenfinder.Enums;

namespace Valrarix.Aktenfinder.Models;

/// <summary>
///     Caches displayed app notifications that happened since the last application start.
/// </summary>
public class NotificationAreaCache
{
    private readonly int _maxNumberMessages;

    private readonly List<Tuple<string, NotificationType>> _messages =
        new();

    /// <summary>
    /// The capacity must be positive; zero would make every Add evict from an empty list.
    /// </summary>
    public NotificationAreaCache(int maxNumberMessages)
    {
        if (maxNumberMessages <= 0)
        {
            throw new InvalidOperationException("maxNumberMessages must be bigger than zero.");
        }

        _maxNumberMessages = maxNumberMessages;
    }

    /// <summary>
    ///     Adds a notification to the cache.
    /// </summary>
    public void Add(Tuple<string, NotificationType> message)
    {
        // Ring behaviour: at capacity the oldest message is dropped first, so Count never exceeds
        // the maximum.
        if (_messages.Count == _maxNumberMessages)
        {
            _messages.RemoveAt(0);
        }

        _messages.Add(message);
    }

    /// <summary>
    ///     Returns the number of cached messages.
    /// </summary>
    public int Count()
    {
        return _messages.Count;
    }

    /// <summary>
    ///     Returns a message at the specified index.
    /// </summary>
    public Tuple<string, NotificationType> GetMessageAtIndex(int index)
    {
        // Index 0 is the oldest message; an out-of-range index throws.
        return _messages[index];
    }
}
