/*
 * Copies any sequence into a new ObservableCollection and keeps the enumeration order.
 */
using Valrarix.Components.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valrarix.Api.Extensions;

public static class EnumerableExtensions
{
    public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T>? source)
    {
        try
        {
            // A null source gives an empty collection, so callers can pass the null out value of a
            // failed TryGetValue.
            if (source == null)
            {
                return [];
            }

            ObservableCollection<T> observableCollection = [];

            foreach (T item in source)
            {
                observableCollection.Add(item);
            }

            return observableCollection;
        }
        catch (Exception e)
        {
            DI.Resolve<NLog.ILogger>().Error(e);
            // throw; keeps the original stack trace after the error is logged.
            throw;
        }
    }
}
