/*
 * Carries a success flag, a list of byte arrays each paired with a string, and an error.
 */
using System;
using System.Collections.Generic;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models;

public class SaveLogFilesResult
{
    public bool IsSuccess { get; set; }
    public List<Tuple<byte[], string>> Result { get; set; }
    public Error Error { get; set; }
}
