/*
 * Pairs a Pid with a flag telling whether entries must be created.
 */
using System;

namespace Valrarix.Api.Types
{
    public struct SeitenDatenLinksInfo
    {
        public bool MustCreateEntries;
        public Guid Pid;
    }
}
