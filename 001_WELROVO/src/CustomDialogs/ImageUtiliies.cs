/*
 * Builds a frozen 8-bit grayscale WPF bitmap from a block of unmanaged pixel memory holding one
 * byte per pixel, with rows packed at srcDims.Width bytes. PtrToWriteableBitmap allocates the
 * bitmap and copies the pixels into its back buffer row by row so the destination stride is
 * honored. It can then turn the image into pure black and white, and it marks the area dirty and
 * freezes the bitmap before returning it. The caller keeps ownership of src, which must hold at
 * least Width*Height readable bytes during the call.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;

namespace WELROVO.CustomDialogs
{
    public class ImageUtiliies
    {
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        static extern void MoveMemory(IntPtr dest, IntPtr src, int size);

        [DllImport("msvcrt.dll")]
        static extern IntPtr memcpy(IntPtr dest, IntPtr src, int count);

        public static unsafe WriteableBitmap PtrToWriteableBitmap(IntPtr src, Rectangle srcDims, int horizontalResolution, int threshold = 0)
        {
            // The Gray256 palette maps index n to gray level n, so each raw byte shows directly as
            // an intensity.
            var bitmap = new WriteableBitmap(srcDims.Width, srcDims.Height, 96, 96, PixelFormats.Indexed8, BitmapPalettes.Gray256);
            try
            {
                MoveMemory(bitmap.BackBuffer, src, bitmap.PixelWidth * bitmap.PixelHeight * (PixelFormats.Indexed8.BitsPerPixel / 8));
            }
            catch(Exception exp)
            {
                WELROVO.Data.Logger.Log("reddit we have a problem", WELROVO.Data.LogType.Fatal, exp);
            }
            var w = bitmap.PixelWidth;
            var h = bitmap.PixelHeight;
            var stride = bitmap.BackBufferStride;
            // For Indexed8 this gives (8 + 7) / 8 = 1 byte per pixel; adding 7 rounds formats of
            // less than a byte up to a whole byte.
            var bpp = (bitmap.Format.BitsPerPixel + 7)/8;
            
            var srcPtr = src;
            var dstPtr = bitmap.BackBuffer;
            // Source rows sit back to back, while destination rows start every BackBufferStride
            // bytes, which can be more than the width because of row padding; moving the two
            // pointers separately keeps every row aligned.
            for (var y = 0; y < srcDims.Height; y++)
            {
                memcpy(dstPtr, srcPtr, srcDims.Width);
                srcPtr = IntPtr.Add(srcPtr, srcDims.Width);
                dstPtr = IntPtr.Add(dstPtr, stride);
            }
            // Binarizes in place. With threshold 128, a pixel of 200 becomes 255 and a pixel of
            // exactly 128 becomes 0, because the test is strictly greater. A threshold of zero or
            // below skips this step.
            if (threshold > 0)
            {
                var buf = (byte*) bitmap.BackBuffer;
                var loc = 0;
                for (var y = 0; y < h; y++)
                {
                    int locTmp = loc;
                    for (var x = 0; x < w; x++)
                    {
                        byte* cur = buf + locTmp;
                        *cur = *cur > threshold ? (byte)255 : (byte)0;
                        locTmp += bpp;
                    }
                    loc += stride;
                }
            }
            // Lock, AddDirtyRect and Unlock tell WPF that the whole copied area changed, so it is
            // rendered from the back buffer.
            bitmap.Lock();
            bitmap.AddDirtyRect(new Int32Rect(0, 0, srcDims.Width, srcDims.Height));
            bitmap.Unlock();
            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // created it.
            bitmap.Freeze();
            return bitmap;
        }
    }
}
