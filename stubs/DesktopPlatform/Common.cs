// Stand-in for the desktop platform that the Studio application runs on: its splash messages
// and DPI helpers.
using System;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Garletor.MultiTerm.Desktop.Common
{
    /// <summary>
    /// A line of text drawn on a form at a point, in a font.
    /// </summary>
    public class FormMessage
    {
        public FormMessage(string text, Point location, Font font)
        {
            Text = text;
            Location = location;
            Font = font;
        }

        public string Text { get; set; }

        public Point Location { get; }

        public Font Font { get; }
    }

    /// <summary>
    /// Sizes images and positions for the screen's scale (its DPI against 96).
    /// </summary>
    public static class DpiAwareUtil
    {
        private static readonly string[] ScaleSuffixes = { "_2_5x", "_2_25x", "_2x", "_1_75x", "_1_5x", "_1_25x" };
        private static readonly float[] Scales = { 2.5f, 2.25f, 2f, 1.75f, 1.5f, 1.25f };

        private static float Scale
        {
            get
            {
                using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return graphics.DpiX / 96f;
                }
            }
        }

        /// <summary>
        /// The stand-in's windows take the system font at every scale: there is nothing to fix.
        /// </summary>
        public static void FixDefaultFontSize()
        {
        }

        /// <summary>
        /// The image for the screen's scale: name_2x, name_1_25x ... the largest not above it, else name.
        /// </summary>
        public static Image GetImageForCurrentDpi(ResourceManager resources, CultureInfo culture, string name)
        {
            var scale = Scale;
            for (var i = 0; i < Scales.Length; i++)
            {
                if (scale >= Scales[i] && resources.GetObject(name + ScaleSuffixes[i], culture) is Image image)
                {
                    return image;
                }
            }
            return (Image)resources.GetObject(name, culture);
        }

        /// <summary>
        /// The point scaled from 96 DPI to the screen's.
        /// </summary>
        public static Point GetPointAdjustedForCurrentDpi(int x, int y)
        {
            var scale = Scale;
            return new Point((int)(x * scale), (int)(y * scale));
        }
    }
}
