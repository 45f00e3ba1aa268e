/*
 * Builds a parameterized command from a list of values of one type, such as for an IN list. The
 * SQL must contain a {0} placeholder, which is replaced by numbered parameter markers.
 * GetDbTypeForDataType picks a single DbType from the type argument and uses it for every
 * parameter.
 */
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Valrarix.Api.Helpers;

public static class RagRequestParamHelper
{
    public static IDbCommand GetParametrizedCommand<T>(this IRagDbConnection connection, string sqlCommand, IEnumerable<T> queryParams)
    {
        try
        {
            // The sequence is enumerated once, so the count and the values come from the same
            // pass.
            List<T> queryParamsList = queryParams.ToList();
            RagRequestParam[] ragRequestParams = new RagRequestParam[queryParamsList.Count];
            string[] paramSizeIndicatorsList = new string[queryParamsList.Count];

            for (int i = 0; i < queryParamsList.Count; i++)
            {
                ragRequestParams[i] = new RagRequestParam($"Param{i}", GetDbTypeForDataType(typeof(T)), queryParamsList[i]);
                // Marker i and parameter i share the same index; markers carry the colon,
                // parameter names do not. Three values give ":Param0,:Param1,:Param2".
                paramSizeIndicatorsList[i] = $":Param{i}";
            }

            string paramSizeString = string.Join(",", paramSizeIndicatorsList);
            // Any other braces in the SQL must be doubled for string.Format. An empty value list
            // substitutes an empty string and adds no parameters.
            sqlCommand = string.Format(sqlCommand, paramSizeString);
            IDbCommand command = connection.CreateParametrizedCommand(sqlCommand, [.. ragRequestParams]);
            return command;
        }
        catch (Exception e)
        {
            DI.Resolve<NLog.ILogger>().Error(e, "Error creating paramatrized command.");
            throw;
        }
    }
    
    /// <summary>
    /// Matches the static type argument exactly against ten types, so int? or any other type throws
    /// InvalidOperationException, which the caller logs and rethrows.
    /// </summary>
    private static System.Data.DbType GetDbTypeForDataType(Type type)
    {
        if (type == typeof(string))
            return System.Data.DbType.String;

        if (type == typeof(Guid))
            return System.Data.DbType.Guid;

        if (type == typeof(bool))
            return System.Data.DbType.Boolean;

        if (type == typeof(DateTime))
            return System.Data.DbType.DateTime;

        if (type == typeof(byte))
            return System.Data.DbType.Byte;

        if (type == typeof(double))
            return System.Data.DbType.Double;

        if (type == typeof(object))
            return System.Data.DbType.Object;

        if (type == typeof(short))
            return System.Data.DbType.Int16;

        if (type == typeof(int))
            return System.Data.DbType.Int32;

        if (type == typeof(long))
            return System.Data.DbType.Int64;

        throw new InvalidOperationException("Unexpected type passed.");
    }
}
