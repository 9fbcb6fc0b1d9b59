// Hidden-strings stand-in: the text behind each id is hidden and not decoded here; every id
// gives a placeholder made from the id alone ("s" and the id in hex).
namespace Obvilin.Client.Wpf.UserControls
{
    internal static class lf
    {
        internal static string byz(int id)
        {
            return "s" + id.ToString("x");
        }
    }
}
