// Stand-in for Actipro's editor parts (not the maker's code), written from the callers in this repo.
using System.Collections.Generic;

namespace ActiproSoftware.Windows.Controls.Editors.Primitives
{
    /// <summary>One piece of an edit box's text.</summary>
    public interface IPart
    {
        /// <summary>Where the piece starts in the edit box's text.</summary>
        int StartOffset { get; }
    }

    /// <summary>A run of letters or digits in an edit box's text.</summary>
    internal sealed class TextPart : IPart
    {
        private TextPart(int startOffset, string text)
        {
            StartOffset = startOffset;
            Text = text;
        }

        public int StartOffset { get; }

        public string Text { get; }

        public static IReadOnlyList<IPart> Split(string? text)
        {
            var parts = new List<IPart>();
            if (string.IsNullOrEmpty(text))
                return parts;
            int start = -1;
            for (int i = 0; i <= text!.Length; i++)
            {
                bool inRun = i < text.Length && char.IsLetterOrDigit(text[i]);
                if (inRun && start < 0)
                    start = i;
                else if (!inRun && start >= 0)
                {
                    parts.Add(new TextPart(start, text.Substring(start, i - start)));
                    start = -1;
                }
            }
            return parts;
        }
    }
}
