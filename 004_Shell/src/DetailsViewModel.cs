using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;

/// <summary>
/// A node document's navigation: the panel it shows, by key, and the help topics its panels open.
/// </summary>
public sealed class DetailsViewModel
{
    private readonly MutableCurrentValue<string?> currentPage = new MutableCurrentValue<string?>(null);

    public void NavigateTo(string pageKey) => currentPage.Update(pageKey);

    /// <summary>
    /// A message for one of the document's panels (an address's activity, a block's details): its
    /// label is the key of the panel that takes it, which is shown.
    /// </summary>
    public void HandleMessage(ILabeledItem message) => NavigateTo(message.GetLabel());

    public void OpenHelp(string topicID) => Shell.App.Current()!.GetPipeline().ShowHelpTopic(topicID);
}

/// <summary>
/// Whoever wants to hear when the node's connections change.
/// </summary>
public sealed class ConnectionHub
{
    private readonly List<Action> listeners = new List<Action>();

    public void AddListener(Action listener)
    {
        lock (listeners)
        {
            listeners.Add(listener);
        }
    }
}
