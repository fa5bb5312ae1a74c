/*
 * Encodes a Bitmap as an uncompressed 24-bit BMP held in memory, and can write that BMP to a file.
 * SaveBitmapToStream sizes one zeroed buffer. It fills the 14-byte file header and the 40-byte
 * info header in little-endian order, then copies the pixels starting from the bottom row.
 * SaveBitmapToFile only creates the file and writes that buffer.
 */
using System;

using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
 

namespace BelreRex {

public class BitmapSaver

{
  /// <summary>
  /// Creates or overwrites szPath, then writes the whole encoded buffer at once.
  /// </summary>
  public static void SaveBitmapToFile(Image image, string szPath)

  {

    FileStream outputStream = File.Create(szPath);

    Byte[] outputBuffer = SaveBitmapToStream(image);
 
    outputStream.Write(outputBuffer, 0, outputBuffer.Length);

    outputStream.Close(); 

  } 

  public static Byte[] SaveBitmapToStream(Image image)
  { 
    // The image must actually be a Bitmap, or this cast throws InvalidCastException.
    Bitmap bitmap=(Bitmap)image; 

    // Pixel data size, with each 3-byte-per-pixel row padded to four bytes; e.g. width 2, height 1
    // gives 1*9/4=2, times 4 = 8, which is 6 pixel bytes plus 2 padding.
    int structSize = 4 * ((bitmap.Height * (3 * bitmap.Width + 3)/4));

    int outputSize = 14 + 40 + structSize;

    Byte[] outputBuffer = new Byte[outputSize];
 
    /* 14 BITMAPFILEHEADER tag.*/ 

    outputBuffer[0] = 0x42; 

    outputBuffer[1] = 0x4D; 

    // Total file size goes in bytes 2 to 5; bytes 6 to 9 stay zero from the new array.
    outputBuffer[2] = (Byte)outputSize;

    outputBuffer[3] = (Byte)(outputSize >> 8);

    outputBuffer[4] = (Byte)(outputSize >> 16);

    outputBuffer[5] = (Byte)(outputSize >> 24);

    outputBuffer[10] = 54; //(54 byte offset) - Bitmap bits offset.
 
    /* S40 BITMAPINFOHEADER (size, width, height, planes, bit count, compression, size image, x and y pels per meter, ColorUsed, ColorImportant) */ 
  
    /* 14 (size) */ 

    outputBuffer[14] = 40 ;

    /* width */ 

    outputBuffer[18] = (Byte)bitmap.Width;

    outputBuffer[19] = (Byte)(bitmap.Width >> 8);

    outputBuffer[20] = (Byte)(bitmap.Width >> 16);

    outputBuffer[21] = (Byte)(bitmap.Width >> 24);
 
    /* height */ 

    outputBuffer[22] = (Byte)bitmap.Height;

    outputBuffer[23] = (Byte)(bitmap.Height >> 8);

    outputBuffer[24] = (Byte)(bitmap.Height >> 16);

    outputBuffer[25] = (Byte)(bitmap.Height >> 24);
 
    /* planes */ 

    outputBuffer[26] = 1;
 
    /* bit count */
  
    outputBuffer[28] = 24;
 
    /* Compression */
  
    outputBuffer[30] = 0; 

    outputBuffer[31] = 0; 

    outputBuffer[32] = 0; 

    outputBuffer[33] = 0; 
 
    /* Size Image */

    outputBuffer[34] = (Byte)structSize;

    outputBuffer[35] = (Byte)(structSize >> 8);

    outputBuffer[36] = (Byte)(structSize >> 16);

    outputBuffer[37] = (Byte)(structSize >> 24); 
 
    /* x pelsMeter */

    outputBuffer[38] = 0; 

    outputBuffer[39] = 0; 

    outputBuffer[40] = 0; 

    outputBuffer[41] = 0;
 
    /* y pelsMeter  */

    outputBuffer[42] = 0; 

    outputBuffer[43] = 0;

    outputBuffer[44] = 0;

    outputBuffer[45] = 0; 
 
    /* Color Used */ 

    outputBuffer[46] = 0;

    outputBuffer[47] = 0;

    outputBuffer[48] = 0;

    outputBuffer[49] = 0;
   
    /* Color Important */

    outputBuffer[50] = 0; 

    outputBuffer[51] = 0; 

    outputBuffer[52] = 0; 

    outputBuffer[53] = 0; 
 
    /* Data Section */ 

    int positionByte = 54;
 
    // A positive height in the header means rows are stored bottom-up, so the last image row is
    // written first.
    for(int i = bitmap.Height - 1; i>=0; i--)

    { 

        for(int j = 0; j<bitmap.Width; j++)

        { 

            // ToArgb packs 0xAARRGGBB, so the three low bytes give blue, green and red, the order
            // BMP expects; alpha is dropped.
            int tmpColor = bitmap.GetPixel(j,i).ToArgb();

            outputBuffer[positionByte++] = (byte)(tmpColor );

            outputBuffer[positionByte++] = (byte)(tmpColor >> 8);

            outputBuffer[positionByte++] = (byte)(tmpColor >> 16);

        } 
 
        // Padding bytes are skipped, not written, because the array is already zero.
        int tmp = ((3*bitmap.Width)) %4;

        if(tmp != 0)

        {

            positionByte += 4-tmp;  

        } 

    } 

    return outputBuffer;   

   } 

}

}
