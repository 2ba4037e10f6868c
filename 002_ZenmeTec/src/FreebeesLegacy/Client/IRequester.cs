/*
 * Read-only connection and identity settings, all strings, for the client to read.
 */
namespace ZenmeTec.FreebeesLegacy.Client;

internal interface IRequester
{
  string Host { get; }

  string PartnerId { get; }

  string LocationId { get; }

  string SecurityKey { get; }

  string EmployeeName { get; }

  string Language { get; }
}
