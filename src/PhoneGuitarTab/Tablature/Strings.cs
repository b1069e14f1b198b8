/*
 * Holds fixed error message texts for the tablature file reader.
 */
using Ionic.Zlib;

namespace PhoneGuitarTab.Tablature
{
    internal static class Strings
    {
		internal static string UnableToReadFileHeader = "Unable to reader file header";
		internal static string UnsupportedFileVersion = "Unsupported file version";
		internal static string UnexpectedValueInEffect = "Unexpected value in effect";
	}
}
