/*
 * Loads the Outlook MAPI stores once in Init and then serves them from a static list: as sorted
 * OutlookStore models, or looked up by store id. Init must run before the other methods, because
 * _stores is assigned only there and they read it without a null check. Loading skips stores that
 * fail to open and counts them. If the whole store list cannot be read, it retries every 30
 * seconds and at last shows a message box and falls back to an empty list.
 */
using Microsoft.Office.Interop.Outlook;
using Valrarix.Aktenfinder.Mail;
using Valrarix.Aktenfinder.Models;
using Valrarix.Components.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NLog;

namespace Valrarix.Aktenfinder.Outlook;

public static class OutlookService
{
    /// <summary>
    /// Guards _stores. _failedStoresCount is written during loading but read without this lock.
    /// </summary>
    private static readonly object Lock = new object();
    private static List<Store> _stores;
    private static int _failedStoresCount;

    public static void Init()
    {
        lock (Lock)
        {
            _stores = GetAllStores();
        }
    }

    /// <summary>
    /// Builds a new model for each store on each call and sorts them by DisplayName, so the order
    /// does not depend on the order of the Outlook stores.
    /// </summary>
    public static List<OutlookStore> GetOutlookStoreModelsForStores()
    {
        lock (Lock)
        {
            List<OutlookStore> storeModels = new();
            foreach (Store s in _stores)
            {
                OutlookStore storeModel = new()
                {
                    StoreId = s.StoreID,
                    DisplayName = s.DisplayName,
                    CurrentUserExAddress = s.GetCurrentUserExAddress(),
                    CurrentUserSmtpAddress = s.GetCurrentUserSmtpAddress(),
                    MonitorSetting = s.GetMonitorSetting()
                };
                storeModels.Add(storeModel);
            }

            List<OutlookStore> sortedStoreModels = storeModels.OrderBy(x => x.DisplayName).ToList();
            return sortedStoreModels;
        }
    }

    public static int GetFailedStoresCount()
    {
        return _failedStoresCount;
    }

    /// <summary>
    /// Returns null when no loaded store has the given id.
    /// </summary>
    public static Store GetStoreById(string storeId)
    {
        lock (Lock)
        {
            return _stores.FirstOrDefault(x => x.StoreID == storeId);
        }
    }

    /// <summary>
    /// The retry runs on the calling thread and Init holds Lock the whole time. Five retries with a
    /// 30-second sleep before each allow up to six attempts and 150 seconds of blocking before the
    /// fallback.
    /// </summary>
    private static List<Store> GetAllStores(int retryCount = 0)
    {
        DI.Resolve<ILogger>().Info("Fetching Outlook stores...");
        // Reset on every attempt, so after a retry it counts only the failures of the last
        // attempt.
        _failedStoresCount = 0;
        try
        {
            var stores = new List<Store>();
            NameSpace mapi = Globals.ThisAddIn.Application.GetNamespace("MAPI");
            int storesCount = mapi.Stores.Count;
            // Outlook store collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (var i = 1; i <= storesCount; i++)
            {
                try
                {
                    stores.Add(mapi.Stores[i]);
                    DI.Resolve<ILogger>().Info($"Store {i} = '{mapi.Stores[i].DisplayName}'");
                }
                catch (System.Exception e)
                {
                    // A store that fails is only counted and logged; loading goes on with the next
                    // one.
                    _failedStoresCount++;
                    DI.Resolve<ILogger>().Error($"Store {i} = {e.Message}");
                }
            }

            if (_failedStoresCount > 0)
            {
                DI.Resolve<ILogger>().Warn($"Fetched Outlook stores with warnings. Stores count: {stores.Count}, failed stores count: {_failedStoresCount}");
            }
            else
            {
                DI.Resolve<ILogger>().Info($"Successfully fetched Outlook stores. Stores count: {stores.Count}");
            }


            return stores;
        }
        catch (System.Exception e)
        {
            DI.Resolve<ILogger>().Error(e, "Error getting Outlook stores. Retrying again in 30 sec...");
            if (retryCount < 5)
            {
                retryCount++;
                System.Threading.Thread.Sleep(30000);
                return GetAllStores(retryCount);
            }

            DI.Resolve<ILogger>().Error(e, "Error getting Outlook stores. Could not be configured properly.");
            MessageBox.Show($"Beim Ermitteln der Outlook Postfächer ist ein Fehler aufgetreten: {e.Message} Einige Funktionen wie Postfach-Überwachung und Datum-Ermittlung der E-Mails funktionieren möglicherweise nicht korrekt.", "WM Smartmail", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // The empty list lets the other methods run without stores instead of failing after
            // the user has been told.
            return new List<Store>();
        }
    }
}
