using System.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// The selected endpoint of a node's document: its connection, and the context (account or
    /// licence group) the document was opened for.
    /// </summary>
    public sealed class EndpointDetailView : UserControl, ICriteriaView
    {
        private readonly TextBlock connection = new TextBlock();
        private readonly TextBlock context = new TextBlock();
        private NodeConnectionViewModel? selectedEndpoint;

        public EndpointDetailView()
        {
            Content = new StackPanel { Children = { connection, context } };
        }

        public NodeConnectionViewModel? SelectedEndpoint
        {
            get => selectedEndpoint;
            set
            {
                selectedEndpoint = value;
                connection.Text = value?.ConnInfo ?? string.Empty;
            }
        }

        public void SetAuthorizationContext(ILabeledItem authorizationContext)
        {
            context.Text = authorizationContext.GetLabel();
        }

        public void TearDown()
        {
            selectedEndpoint = null;
            connection.Text = string.Empty;
        }
    }
}
