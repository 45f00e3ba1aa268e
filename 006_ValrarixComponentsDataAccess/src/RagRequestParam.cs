/*
 * Holds an immutable name, optional DbType and optional value for one command parameter; the
 * shorter constructors pass null for whatever they omit.
 */
using System;
using System.Data;

namespace Valrarix.Components.DataAccess;

public readonly struct RagRequestParam
{
    public RagRequestParam(string paramName)
        : this(paramName, default, null)
    {
    }

    public RagRequestParam(string paramName, object value)
        : this(paramName, default, value)
    {
    }

    public RagRequestParam(string paramName, DbType paramType)
        : this(paramName, paramType, null)
    {
    }

    /// <summary>
    /// Rejects null, empty or whitespace names with ArgumentException; default(RagRequestParam)
    /// skips this check and has a null ParamName.
    /// </summary>
    public RagRequestParam(string paramName, DbType? paramType, object value)
    {
        if (string.IsNullOrWhiteSpace(paramName))
        {
            throw new ArgumentException( "paramName can not be empty.");
        }

        ParamName = paramName;
        ParamDbType = paramType;
        Value = value;
    }

    public string ParamName { get; }

    public DbType? ParamDbType { get; }

    public object Value { get; }
}
