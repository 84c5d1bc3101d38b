using System;
using System.IO;

// The decompressor of the embedded string and value tables. Embedded strings and values are not decoded here.
internal static class Decompressor
{
    internal static MemoryStream Decompress(Stream stream)
    {
        throw new NotSupportedException("Embedded strings and values are not decoded.");
    }
}
