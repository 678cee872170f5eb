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
}
