/*
 * Types identified by a settable Guid Id, with no other members.
 */
using System;

namespace CECommon.Interfaces
{
    public interface IGuidIdentified
    {
        Guid Id { get; set; }
    }
}
