using System.Collections.Generic;
using System.IO;

internal static class ResourceStrings
{
    private static BinaryReader _reader;
    private static readonly Dictionary<int, string> IconsNames = new Dictionary<int, string>(20);
    private static byte[] _bufferByte;
    private static short _bufferShort;
    private static bool _checksum;
    private static byte[] _checksumBuffer;

    /// <summary>
    /// The program's strings are kept encoded in a resource that these sources do not hold, and
    /// they are not decoded here: every id gives an empty string.
    /// </summary>
    internal static string GetString(int id)
    {
        return "";
    }
}
