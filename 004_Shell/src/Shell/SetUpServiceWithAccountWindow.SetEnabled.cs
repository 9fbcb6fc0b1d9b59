namespace Shell
{
    public sealed partial class SetUpServiceWithAccountWindow
    {
        /// <summary>
        /// Once the form has its view model, the window takes input again.
        /// </summary>
        private void SetEnabled()
        {
            SetLoadingPanel(false);
        }
    }
}
