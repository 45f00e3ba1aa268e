/*
 * Reads typed values from appsettings.json by key, including nested keys such as
 * Database:LongRunningCommandTimeoutMs. The file is loaded once in the static constructor and
 * shared by all getters. Each getter logs a failure through the resolved NLog logger and then
 * rethrows it.
 */
using System;
using Microsoft.Extensions.Configuration;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Api.Helpers;

public static class AppSettingsReader
{
    private static readonly IConfiguration Configuration;
    
    static AppSettingsReader()
    {
        // The file is not optional. If it is missing, the static constructor fails, and every
        // later use of the class throws TypeInitializationException.
        Configuration = new ConfigurationBuilder() 
            .AddJsonFile("appsettings.json") 
            .Build(); 
    }
    
    public static string GetStringValue(string key)
    {
        try
        {
            string value = Configuration[key] ?? throw new InvalidOperationException(key + " not found in appsettings.json or invalid value.");
            return value;
        }
        catch (Exception e)
        {
            DI.Resolve<NLog.ILogger>().Error(e, "Error reading key '" + key + "' from config file.");
            throw;
        }
    }

    public static int GetIntValue(string key)
    {
        try
        {
            // A missing key throws InvalidOperationException. Text that is not an integer, or lies
            // outside the Int32 range, throws from int.Parse.
            int value = int.Parse(Configuration[key] ?? throw new InvalidOperationException(key + " not found in appsettings.json or invalid value."));
            return value;
        }
        catch (Exception e)
        {
            DI.Resolve<NLog.ILogger>().Error(e, "Error reading key '" + key + "' from config file.");
            throw;
        }
    }
    
    public static bool GetBoolValue(string key)
    {
        try
        {
            bool value = bool.Parse(Configuration[key] ?? throw new InvalidOperationException(key + " not found in appsettings.json or invalid value."));
            return value;
        }
        catch (Exception e)
        {
            DI.Resolve<NLog.ILogger>().Error(e, "Error reading key '" + key + "' from config file.");
            throw;
        }
    }
    
    public static char? GetCharValue(string key)
    {
        try
        {
            string? value = Configuration[key];
            // Unlike the other getters, a missing or empty value gives null instead of throwing.
            // Otherwise only the first character counts, so ";;" returns ';'.
            return !string.IsNullOrEmpty(value) ? value[0] : null;
        }
        catch (Exception e)
        {
            DI.Resolve<NLog.ILogger>().Error(e, "Error reading key '" + key + "' from config file.");
            throw;
        }
    }
}
