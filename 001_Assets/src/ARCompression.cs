/*
 * Decompresses a whole GZip byte array into a new byte array with SharpZipLib. The data is
 * streamed through CopyStream in 1024-byte chunks into a memory stream.
 */
using System;
using System.IO;

//------------------------------------------

using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

public class ARCompression
{
    //---------------------
    // 文字列の圧縮について。 GZip
	public static void CopyStream( System.IO.Stream input, System.IO.Stream output)
	{
	    byte[] buffer = new byte[1024];
	
	    int pos;
	    // Read returns 0 only at end of stream. Writing just pos bytes keeps a short final chunk
	    // from copying stale buffer contents.
	    while ((pos = input.Read(buffer, 0, buffer.Length)) > 0)
	    {
	        output.Write(buffer, 0, pos);
	    }
	}
	
	public static byte[] Decompress(byte[] compressed_buf)
	{
        //---------------------
        // 実体から実体へ
        // sharpziplib
    	byte[] decompressed = null;
    	
    	using(System.IO.MemoryStream msin = new System.IO.MemoryStream(compressed_buf))
    	using(GZipInputStream input = new GZipInputStream(msin))
    	using(System.IO.MemoryStream msout = new System.IO.MemoryStream())
    	{
    	    CopyStream(input, msout);
    	    decompressed = msout.ToArray();
    	}

        // A full garbage collection runs on every call, after all three streams are disposed.
        System.GC.Collect();
       	
    	return decompressed;
	}	
}
