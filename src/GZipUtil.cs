/*
 * Decompresses gzip data held in memory by streaming the inflated bytes through a 4 KB buffer into
 * a growable memory stream and returning them as a new array.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Core;
using UnityEngine;

public static class GZipUtil {
    public static byte[] Decompress(byte[] data)
    {
        try
        {
            using(var input = new MemoryStream(data))
            {
                using(var unzip = new GZipInputStream(input))
                {
                    using(var memStream = new MemoryStream())
                    {
                        byte[] writeData = new byte[4096];
                        StreamUtils.Copy(unzip, memStream, writeData);
                        return memStream.ToArray();
                    }
                }
            }
        }
        catch (Exception exception)
        {
            Debug.LogWarning("Error while decompressing. " + exception);
            // Corrupt, truncated or null input is logged as a warning and returns null instead of
            // throwing.
            return null;
        }
    }
}
