/*
 * Supplies the current UTC time through an interface that can be replaced.
 */
using System;

namespace EFT_LORDATIX.Utilities
{
    public interface IDateTime
    {
        DateTime getUtcNow();
    }
}
