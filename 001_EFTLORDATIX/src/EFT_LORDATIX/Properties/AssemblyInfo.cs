using System.Runtime.CompilerServices;

// The example program (001_EFTLORDATIX/example) plays the host for the serial run, which needs the
// internal ProcessPOSXML.
[assembly: InternalsVisibleTo("RenlarexExample")]
