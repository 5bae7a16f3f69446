// Stand-in for the Zen library (UIColor): a colour for rich-text UI, written "#RRGGBB" (or
// "#RRGGBBAA" when not opaque) as <color=...> tags take it.
using System;
using UnityEngine;

namespace Zen.Lib
{
    public readonly struct UIColor
    {
        public static readonly UIColor ValheimYellow = FromRgb(0xFF, 0xC4, 0x00);
        public static readonly UIColor ValheimOrange = FromRgb(0xFF, 0x8C, 0x1A);
        public static readonly UIColor Orange = FromRgb(0xFF, 0xA5, 0x00);
        public static readonly UIColor Gray = FromRgb(0x80, 0x80, 0x80);
        public static readonly UIColor MinorInfo = FromRgb(0xA0, 0xA0, 0xA0);
        public static readonly UIColor Clear = new(new Color(0f, 0f, 0f, 0f));

        public UIColor(Color color)
        {
            Color = color;
        }

        public Color Color { get; }

        public static implicit operator Color(UIColor color) => color.Color;
        public static implicit operator UIColor(Color color) => new(color);

        public override string ToString()
        {
            string rgb = $"#{Byte(Color.r):X2}{Byte(Color.g):X2}{Byte(Color.b):X2}";
            return Color.a < 1f ? rgb + $"{Byte(Color.a):X2}" : rgb;
        }

        private static int Byte(float channel) => (int)Math.Round(Math.Max(0f, Math.Min(1f, channel)) * 255f);

        private static UIColor FromRgb(byte r, byte g, byte b) => new(new Color(r / 255f, g / 255f, b / 255f, 1f));
    }
}
