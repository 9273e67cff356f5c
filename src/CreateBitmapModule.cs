using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;

static class CreateBitmapModule
{
    /// <summary>
    /// Overwritten by every call of the decimal overload, so it holds the last Amplitude used.
    /// </summary>
    public static decimal sinamplitude;

    public static BitmapSource CreateBitmap(decimal[,] DecimalArray, decimal Amplitude, bool DistinctColorSettings = false)
    {
        sinamplitude = Amplitude;

        //  set a colour for each pixel (4 values per pixel: B/G/R/Alpha)

        List<byte> colorformatPixels = new List<byte>();
        List<Color> SmoothColorList = null;

        if (DistinctColorSettings)
        {
            SmoothColorList = CreateBitmapModule.SmoothColorList;

        }
        else
        {
            SmoothColorList = CreateBitmapModule.SmoothColorList;

        }

        int Blue = 255;
        int Green = (255 << 8);
        int Red = (255 << 16);
        for (int j = 0; j <= DecimalArray.GetLength(0) - 1; j++)
        {
            for (int i = 0; i <= DecimalArray.GetLength(1) - 1; i++)
            {
                decimal value = DecimalArray[j, i];
                // Default alpha, kept for white pixels and for values beyond 95% of Amplitude.
                int Gradient = 255;

                Blue = Brushes.White.Color.B;
                Green = Brushes.White.Color.G;
                Red = Brushes.White.Color.R;

                // Values under one ten-thousandth of Amplitude count as zero and stay opaque
                // white; with Amplitude 2 the cut-off is 0.0002. A zero Amplitude lets an exact
                // zero value reach the division below and throw.
                if ((sinamplitude * 0.0001m) > Math.Abs(value))
                {
                    Blue = Brushes.White.Color.B;
                    Green = Brushes.White.Color.G;
                    Red = Brushes.White.Color.R;

                }
                else if (value > 0)
                {
                    //  above x axle - red

                    if (sinamplitude * 0.95m < value)

                    {
                        Blue = Brushes.Red.Color.B;
                        Green = Brushes.Red.Color.G;
                        Red = Brushes.Red.Color.R;

                    }
                    else
                    {
                        Blue = Brushes.Red.Color.B;
                        Green = Brushes.Red.Color.G;
                        Red = Brushes.Red.Color.R;
                        // The byte cast applies to the scaled ratio before the multiply by ten, so
                        // it truncates first. A value at 5% of Amplitude gives 12 × 10 = 120, and
                        // one at 30% gives 760, which is clamped below. Here the ratio stays at or
                        // under 0.95, so the cast stays within 0 to 242.
                        Gradient = (byte)Math.Abs(255 * value / sinamplitude) * 10;
                    }
                }
                else
                {
                    //  below x axle - blue

                    if (sinamplitude * 0.95m < Math.Abs(value))

                    {
                        Blue = Brushes.Blue.Color.B;
                        Green = Brushes.Blue.Color.G;
                        Red = Brushes.Blue.Color.R;

                    }
                    else
                    {
                        Blue = Brushes.Blue.Color.B;
                        Green = Brushes.Blue.Color.G;
                        Red = Brushes.Blue.Color.R;
                        Gradient = (byte)Math.Abs(255 * value / sinamplitude) * 10;
                    }
                }


                // Keeps alpha within a byte; alpha saturates once |value| passes roughly a tenth
                // of Amplitude.
                if (Gradient > 255) Gradient = 255;


                // The order must match the Bgra32 byte layout: blue, green, red, alpha.
                colorformatPixels.Add((byte)Blue);
                colorformatPixels.Add((byte)Green);
                colorformatPixels.Add((byte)Red);
                colorformatPixels.Add((byte)Gradient);

            }
        }

        // 96 dpi maps one pixel to one WPF device-independent unit.
        double dpiX = 96;
        double dpiY = 96;
        PixelFormat pixelFormat = PixelFormats.Bgra32;

        //  divide value by 8 because not all pixelFormat is in a single byte - 32 bits = 4 Bytes  ==> 1 Bit represents 1/8 of a Byte
        int bytesPerPixel = (pixelFormat.BitsPerPixel + 7) / 8;

        //  nr. of bytes of each 'horizontal line'
        //  or: if 32BPP, each horizontal pixel line has 4 byte to discribe the color
        var stride = bytesPerPixel * DecimalArray.GetLength(1);

        // Pixel size is one less than the array in each dimension, so the last column and last row
        // of the buffer, laid out with the full stride, are not shown.
        return BitmapSource.Create(DecimalArray.GetLength(1) - 1, DecimalArray.GetLength(0) - 1, dpiX, dpiY, pixelFormat, null, colorformatPixels.ToArray(), stride);
    }


    public static BitmapSource CreateBitmap(int[,] IntegerArray, int Width, int Height, bool DistinctColorSettings = false)
    {
        //  set a colour for each pixel (4 values per pixel: B/G/R/Alpha)

        List<byte> colorformatPixels = new List<byte>();
        List<Color> SmoothColorList = null;

        if (DistinctColorSettings)
        {
            SmoothColorList = CreateBitmapModule.SmoothColorList;

        }
        else
        {
            SmoothColorList = CreateBitmapModule.SmoothColorList;

        }

        // Width must not exceed the first array dimension and Height the second, or the indexing
        // below throws.
        for (int i = 0; i <= Height - 1; i++)
        {
            for (int j = 0; j <= Width - 1; j++)
            {
                // k must be a valid index into SmoothColorList; a negative or too large one throws
                // ArgumentOutOfRangeException.
                int k = IntegerArray[j, i];

                colorformatPixels.Add(SmoothColorList[k].B);
                colorformatPixels.Add(SmoothColorList[k].G);
                colorformatPixels.Add(SmoothColorList[k].R);
                colorformatPixels.Add(255);
            }
        }

        double dpiX = 96;
        double dpiY = 96;
        PixelFormat pixelFormat = PixelFormats.Pbgra32;
        //  divide value by 8 because not all pixelFormat is in a single byte - 32 bits = 4 Bytes  ==> 1 Bit represents 1/8 of a Byte
        int bytesPerPixel = (pixelFormat.BitsPerPixel + 7) / 8;

        //  nr. of bytes of each 'horizontal line'
        //  or: if 32BPP, each horizontal pixel line has 4 byte to discribe the color
        var stride = bytesPerPixel * Width;

        return BitmapSource.Create(Width, Height, dpiX, dpiY, pixelFormat, null, colorformatPixels.ToArray(), stride);
    }

    private static List<Color> SmoothColorList = new List<Color>();
}
