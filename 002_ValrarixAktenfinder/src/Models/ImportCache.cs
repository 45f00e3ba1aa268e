/*
 * Keeps a process-wide list of import request and response pairs behind one lock, so Add, Clear
 * and the queries can run from different threads. Each query returns a new list built under the
 * lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Valrarix.Aktenfinder.Models;

public static class ImportCache
{
    private static readonly List<Import> Imports = new();
    private static readonly object Lock = new();

    public static void Add(Import import)
    {
        lock (Lock)
        {
            Imports.Add(import);
        }
    }

    public static void Clear()
    {
        lock (Lock)
        {
            Imports.Clear();
        }
    }

    public static List<Import> GetAllImports()
    {
        lock (Lock)
        {
            // Returns a copy taken under the lock, so enumerating it cannot race with Add or Clear.
            return Imports.ToList();
        }
    }

    /// <summary>
    /// Only status 200 OK counts as success. Even 201 Created lands in GetFailedImports, so the two
    /// lists always split the cache with no overlap.
    /// </summary>
    public static List<Import> GetSuccessfulImports()
    {
        lock (Lock)
        {
            return Imports.Where(x => x.Response.Status == HttpStatusCode.OK).ToList();
        }
    }

    public static List<Import> GetFailedImports()
    {
        lock (Lock)
        {
            return Imports.Where(x => x.Response.Status != HttpStatusCode.OK).ToList();
        }
    }
}
