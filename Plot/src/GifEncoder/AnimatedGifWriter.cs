using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace GifEncoder
{
    /// <summary>
    /// Writes a GIF89a file of one or more frames: each frame with its own colour table (the exact
    /// colours when it has at most 256, else 3-3-2 bit RGB), a delay, and LZW-compressed pixels. A
    /// looping file carries the NETSCAPE2.0 block; without it a viewer plays the frames once.
    /// </summary>
    public class AnimatedGifWriter
    {
        readonly Stream stream;
        readonly int width, height;

        /// <param name="loop">True to repeat the frames for ever, false to play them once.</param>
        public AnimatedGifWriter(Stream stream, int width, int height, bool loop)
        {
            this.stream = stream;
            this.width = width;
            this.height = height;
            WriteString("GIF89a");
            WriteShort(width);
            WriteShort(height);
            stream.WriteByte(0x70); // no global colour table, 8 bits of colour resolution
            stream.WriteByte(0);    // background colour index
            stream.WriteByte(0);    // pixel aspect ratio
            if (loop)
            {
                stream.WriteByte(0x21);
                stream.WriteByte(0xFF);
                stream.WriteByte(11);
                WriteString("NETSCAPE2.0");
                stream.WriteByte(3);
                stream.WriteByte(1);
                WriteShort(0);      // repeat count 0: for ever
                stream.WriteByte(0);
            }
        }

        /// <summary>Adds a frame, drawn at the top left corner and cut to the file's size.</summary>
        /// <param name="delay">Time the frame stays, in hundredths of a second.</param>
        public void AddFrame(Image image, int delay)
        {
            int w = System.Math.Min(width, image.Width), h = System.Math.Min(height, image.Height);
            int[] argb = new int[w * h];
            using (Bitmap bitmap = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
                }
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < h; y++)
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), argb, y * w, w);
                bitmap.UnlockBits(data);
            }

            // The colour table: the frame's own colours, or the 3-3-2 cube when there are more.
            Dictionary<int, int> indexOf = new Dictionary<int, int>();
            List<int> colours = new List<int>();
            byte[] pixels = new byte[argb.Length];
            for (int i = 0; i < argb.Length && colours.Count <= 256; i++)
            {
                int rgb = argb[i] & 0xFFFFFF;
                if (!indexOf.ContainsKey(rgb))
                {
                    indexOf[rgb] = colours.Count;
                    colours.Add(rgb);
                }
            }
            if (colours.Count <= 256)
            {
                for (int i = 0; i < argb.Length; i++)
                    pixels[i] = (byte)indexOf[argb[i] & 0xFFFFFF];
            }
            else
            {
                colours.Clear();
                for (int i = 0; i < 256; i++)
                    colours.Add((((i >> 5) & 7) * 255 / 7) << 16 | (((i >> 2) & 7) * 255 / 7) << 8 | (i & 3) * 255 / 3);
                for (int i = 0; i < argb.Length; i++)
                    pixels[i] = (byte)(((argb[i] >> 21) & 7) << 5 | ((argb[i] >> 13) & 7) << 2 | ((argb[i] >> 6) & 3));
            }
            int tableBits = 1;
            while ((1 << tableBits) < colours.Count)
                tableBits++;

            // Graphic control extension: the delay, no transparency.
            stream.WriteByte(0x21);
            stream.WriteByte(0xF9);
            stream.WriteByte(4);
            stream.WriteByte(0x04); // disposal: leave the frame in place
            WriteShort(delay);
            stream.WriteByte(0);
            stream.WriteByte(0);

            // Image descriptor with a local colour table.
            stream.WriteByte(0x2C);
            WriteShort(0);
            WriteShort(0);
            WriteShort(w);
            WriteShort(h);
            stream.WriteByte((byte)(0x80 | (tableBits - 1)));
            for (int i = 0; i < (1 << tableBits); i++)
            {
                int c = i < colours.Count ? colours[i] : 0;
                stream.WriteByte((byte)(c >> 16));
                stream.WriteByte((byte)(c >> 8));
                stream.WriteByte((byte)c);
            }
            WritePixels(pixels, System.Math.Max(2, tableBits));
        }

        /// <summary>Ends the file.</summary>
        public void Finish()
        {
            stream.WriteByte(0x3B);
            stream.Flush();
        }

        #region LZW
        byte[] block = new byte[255];
        int blockLength;
        int bitBuffer, bitCount;
        int codeBits, maxCode, nextCode, clearCode, initialBits;
        bool clearing;

        /// <summary>
        /// The pixels as LZW codes of growing width (GIF's variant: a clear code, codes up to 12
        /// bits, the table started again when it is full, an end code), in blocks of at most 255
        /// bytes.
        /// </summary>
        void WritePixels(byte[] pixels, int minCodeSize)
        {
            stream.WriteByte((byte)minCodeSize);
            initialBits = minCodeSize + 1;
            codeBits = initialBits;
            maxCode = (1 << codeBits) - 1;
            clearCode = 1 << minCodeSize;
            nextCode = clearCode + 2;
            bitBuffer = 0;
            bitCount = 0;
            blockLength = 0;
            clearing = false;
            Dictionary<int, int> table = new Dictionary<int, int>();

            Output(clearCode);
            int prefix = pixels.Length > 0 ? pixels[0] : 0;
            for (int i = 1; i < pixels.Length; i++)
            {
                int key = (prefix << 8) | pixels[i];
                int code;
                if (table.TryGetValue(key, out code))
                {
                    prefix = code;
                    continue;
                }
                Output(prefix);
                prefix = pixels[i];
                if (nextCode < 4096)
                {
                    table[key] = nextCode++;
                }
                else
                {
                    table.Clear();
                    nextCode = clearCode + 2;
                    clearing = true;
                    Output(clearCode);
                }
            }
            Output(prefix);
            Output(clearCode + 1);
            if (bitCount > 0)
                WriteByteToBlock((byte)bitBuffer);
            FlushBlock();
            stream.WriteByte(0);
        }

        void Output(int code)
        {
            bitBuffer |= code << bitCount;
            bitCount += codeBits;
            while (bitCount >= 8)
            {
                WriteByteToBlock((byte)bitBuffer);
                bitBuffer >>= 8;
                bitCount -= 8;
            }
            // The decoder widens its codes one code after the table passes the current width;
            // after a clear code both start again from the initial width.
            if (clearing)
            {
                codeBits = initialBits;
                maxCode = (1 << codeBits) - 1;
                clearing = false;
            }
            else if (nextCode > maxCode && codeBits < 12)
            {
                codeBits++;
                maxCode = codeBits == 12 ? 4096 : (1 << codeBits) - 1;
            }
        }

        void WriteByteToBlock(byte value)
        {
            block[blockLength++] = value;
            if (blockLength == 255)
                FlushBlock();
        }

        void FlushBlock()
        {
            if (blockLength == 0)
                return;
            stream.WriteByte((byte)blockLength);
            stream.Write(block, 0, blockLength);
            blockLength = 0;
        }
        #endregion

        void WriteShort(int value)
        {
            stream.WriteByte((byte)(value & 0xFF));
            stream.WriteByte((byte)((value >> 8) & 0xFF));
        }

        void WriteString(string value)
        {
            foreach (char c in value)
                stream.WriteByte((byte)c);
        }
    }
}
