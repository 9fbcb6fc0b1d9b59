namespace Shell
{
    /// <summary>
    /// A view showing a time that opens the time's details when clicked.
    /// </summary>
    internal interface ITimeLinkView
    {
    }
}
