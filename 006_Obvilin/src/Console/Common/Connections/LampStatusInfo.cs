/*
 * Holds a status color with its text. The extension Status turns a color and text into an
 * ILampStatus.
 */
using System;

namespace Obvilin.Console.Common.Connections
{
    public readonly struct LampStatusInfo
    {
        public LampStatusInfo( StatusColor color, string text )
        {
            Color = color;
            Text = text;
        }

        public StatusColor Color { get; }
        public string Text { get; }

        public override string ToString()
        {
            return $"({Color}, {Text})";
        }

        public void Deconstruct(out StatusColor color, out string text)
        {
            color = Color;
            text = Text;
        }
    }

    public static class LampStatusConstruction
    {
        /// <summary>
        /// Allows writing color.Status(text). The result is a WrappedLampStatus, not this struct.
        /// </summary>
        public static ILampStatus Status( this StatusColor color, string text)
		{
            return new WrappedLampStatus(color, text);
		}
    }
}
