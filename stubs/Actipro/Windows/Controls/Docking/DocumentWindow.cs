// Stand-in for Actipro's DocumentWindow (not the maker's code), written from the callers in this repo.
// A document of a DockSite, shown as a tab of the site's TabbedMdiHost while open.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls.Docking
{
    public class DocumentWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(DocumentWindow), new PropertyMetadata(string.Empty));

        private readonly DockSite dockSite;
        private readonly string key;
        private bool canClose = true;

        /// <summary>Creates the document and adds it to <see cref="DockSite.DocumentWindows"/>; <see cref="Open"/> shows it. The image is not shown by the stand-in.</summary>
        public DocumentWindow(DockSite dockSite, string name, string title, ImageSource? imageSource, object content)
        {
            this.dockSite = dockSite ?? throw new ArgumentNullException(nameof(dockSite));
            key = name;
            Title = title;
            Content = content;
            dockSite.DocumentWindows.Add(this);
        }

        /// <summary>Shown on the tab.</summary>
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>Stored only; the stand-in has no tool windows to attach to.</summary>
        public bool CanAttach { get; set; } = true;

        /// <summary>Whether the user can close the document from its tab.</summary>
        public bool CanClose
        {
            get => canClose;
            set
            {
                canClose = value;
                (FindHost()?.ItemContainerGenerator.ContainerFromItem(this) as AdvancedTabItem)?.UpdateCloseButton();
            }
        }

        /// <summary>Stored only; the stand-in cannot float windows.</summary>
        public bool CanFloat { get; set; } = true;

        /// <summary>Whether this document's tab is the selected one; setting true opens and selects it.</summary>
        public bool IsSelected
        {
            get => FindHost() is TabbedMdiHost host && ReferenceEquals(host.SelectedItem, this);
            set
            {
                if (value)
                    Activate(focusContents: false);
            }
        }

        /// <summary>Shows the document as a tab of the site's TabbedMdiHost, if it is not shown yet.</summary>
        public void Open()
        {
            if (!dockSite.DocumentWindows.Contains(this))
                dockSite.DocumentWindows.Add(this);
            var host = FindHost();
            if (host == null || host.Items.Contains(this))
                return;
            if (dockSite.AreNewTabsInsertedBeforeExistingTabs)
                host.Items.Insert(0, this);
            else
                host.Items.Add(this);
        }

        /// <summary>Opens the document if needed and selects its tab; optionally moves keyboard focus into it.</summary>
        public void Activate(bool focusContents = true)
        {
            Open();
            var host = FindHost();
            if (host != null)
                host.SelectedItem = this;
            if (focusContents)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!IsKeyboardFocusWithin)
                        MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                }));
            }
        }

        /// <summary>Removes the document's tab and the document from its DockSite.</summary>
        public void Close()
        {
            FindHost()?.Items.Remove(this);
            dockSite.DocumentWindows.Remove(this);
        }

        public override string ToString() => string.IsNullOrEmpty(Title) ? key : Title;

        internal void RequestCloseByUser() => dockSite.CloseByUser(this);

        private TabbedMdiHost? FindHost() => dockSite.FindHost();
    }
}
