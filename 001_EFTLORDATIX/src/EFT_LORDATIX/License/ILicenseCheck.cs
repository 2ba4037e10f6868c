/*
 * Contract for a license check run through execute, returning a bool.
 */
using EFT_LORDATIX.Models;

namespace EFT_LORDATIX.License
{
    public interface ILicenseCheck
    {
        bool execute();
    }
}
