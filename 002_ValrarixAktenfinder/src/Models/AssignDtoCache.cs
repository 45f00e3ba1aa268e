using System.Collections.Generic;
using System.Linq;
using Valrarix.DataTransfer.Models.DTOs;

namespace Valrarix.Aktenfinder.Models;

/// <summary>
/// Process-wide list of assign requests, guarded by one lock.
/// </summary>
internal static class AssignDtoCache
{
    private static readonly List<AssignDto> CachedDtos = new();
    private static readonly object Lock = new();

    public static void Add(AssignDto dto)
    {
        lock (Lock)
        {
            CachedDtos.Add(dto);
        }
    }

    public static void Clear()
    {
        lock (Lock)
        {
            CachedDtos.Clear();
        }
    }

    public static List<AssignDto> GetAllDtos()
    {
        lock (Lock)
        {
            // Returns a snapshot copy, so callers can enumerate it outside the lock without racing
            // with Add or Clear.
            return CachedDtos.ToList();
        }
    }

    public static List<AssignDto> GetFailedDtos()
    {
        lock (Lock)
        {
            // The lock is reentrant, so calling GetAllDtos while holding it does not deadlock; the
            // result is a snapshot copy.
            return GetAllDtos().Where(x => x.Error != null).ToList();
        }
    }
}
