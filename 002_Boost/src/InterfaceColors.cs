/*
 * Defines an immutable set of six interface colors: three background shades, a fringe, a hill and
 * a cloud. It provides fixed presets and a Lerp that blends two sets channel by channel for
 * transitions between them.
 */
using Microsoft.Xna.Framework;

namespace Boost
{
    internal struct InterfaceColors
    {
        /// <summary>
        /// Each preset lists BgA, BgB, BgC, Fringe, Hill and Cloud in constructor order. Purple and
        /// Yellow have a fully transparent cloud, and None is transparent throughout.
        /// </summary>
        public static readonly InterfaceColors Red = new InterfaceColors
            (
                new Color(216, 171, 140),
                new Color(220, 192, 151),
                new Color(226, 200, 162),
                new Color(139, 7, 53, 188),
                new Color(162, 74, 63, 128),
                new Color(135, 31, 69, 192)
            );

        public static readonly InterfaceColors Purple = new InterfaceColors
            (
                new Color(208, 147, 158),
                new Color(213, 159, 159),
                new Color(219, 168, 168),
                new Color(111, 30, 115, 188),
                new Color(152, 83, 113, 128), 
                Color.Transparent
            );

        public static readonly InterfaceColors Yellow = new InterfaceColors
            (
                new Color(214, 171, 119),
                new Color(219, 202, 147),
                new Color(227, 213, 160),
                new Color(136, 81, 10, 188),
                new Color(197, 141, 62, 128), 
                Color.Transparent
            );


        public static readonly InterfaceColors Green = new InterfaceColors
            (
                new Color(187, 207, 135),
                new Color(196, 214, 160),
                new Color(201, 218, 162),
                new Color(48, 135, 7, 188),
                new Color(88, 111, 45, 128), 
                new Color(72, 115, 26, 192)
            );


        public static readonly InterfaceColors Blue = new InterfaceColors
            (
                new Color(131, 191, 215),
                new Color(150, 192, 223),
                new Color(159, 199, 228),
                new Color(12, 112, 155, 188),
                new Color(54, 116, 185, 128), 
                new Color(33, 144, 170, 192)
            );

        public static readonly InterfaceColors None = new InterfaceColors
            (
                Color.Transparent,
                Color.Transparent,
                Color.Transparent,
                Color.Transparent,
                Color.Transparent,
                Color.Transparent
            );

        /// <summary>
        /// Readonly fields set only in the constructor, so a value never changes once built.
        /// </summary>
        public readonly Color BgA;
        public readonly Color BgB;
        public readonly Color BgC;
        public readonly Color Fringe;
        public readonly Color Hill;
        public readonly Color Cloud;

        public InterfaceColors(Color a, Color b, Color c, Color fringe, Color hill, Color cloud)
        {
            this.BgA = a;
            this.BgB = b;
            this.BgC = c;
            this.Fringe = fringe;
            this.Hill = hill;
            this.Cloud = cloud;
        }

        /// <summary>
        /// Blends each of the six colors on its own, alpha included. Interpolate 0 gives a and 1
        /// gives b. For example, Lerp(Red, Purple, 0.5) leaves Cloud halfway between alpha 192 and
        /// alpha 0, about 96, so clouds fade out during the transition.
        /// </summary>
        public static InterfaceColors Lerp(InterfaceColors a, InterfaceColors b, float interpolate)
        {
            return new InterfaceColors(
                Color.Lerp(a.BgA, b.BgA, interpolate),
                Color.Lerp(a.BgB, b.BgB, interpolate),
                Color.Lerp(a.BgC, b.BgC, interpolate),
                Color.Lerp(a.Fringe, b.Fringe, interpolate),
                Color.Lerp(a.Hill, b.Hill, interpolate),
                Color.Lerp(a.Cloud, b.Cloud, interpolate)
            );
        }
    }
}
