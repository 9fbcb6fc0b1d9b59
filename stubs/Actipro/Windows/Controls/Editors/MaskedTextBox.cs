// Stand-in for Actipro's MaskedTextBox (not the maker's code), written from the callers in this repo.
// The repo's XAML sets no mask on it, so the stand-in is a TextBox whose whole text is the matched text.
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Editors
{
    public class MaskedTextBox : TextBox
    {
        /// <summary>The text that matches the mask; with no mask, all of <see cref="TextBox.Text"/>.</summary>
        public string MatchedText => Text ?? string.Empty;
    }
}
