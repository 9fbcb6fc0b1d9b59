/*
 * Shows a document tab's header either as plain text or as a custom element built by a pluggable
 * resolver. Setting CombinedInfo copies its tab text into OriginalTabText and rebuilds the header.
 * Setting TabHeaderResolver also rebuilds it, so the two properties can arrive in either order.
 * Each rebuild asks the resolver for a view of the current CombinedInfo. A non-null view replaces
 * any earlier custom element in ContentGrid and hides HeaderTextBlock; a null view removes that
 * element and shows the text block again. CombinedTabInfo is the value passed in; it holds the tab
 * text and a resource key and compares by value over both.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Shell
{
    public sealed partial class DocumentTabHeaderView : UserControl
    {
        /// <summary>
        /// The custom header element now in ContentGrid, or null while the text block is shown; it
        /// is kept so the next rebuild can remove exactly this child.
        /// </summary>
        private UIElement? _headerContent;

        // Using a DependencyProperty as the backing store for CombinedInfo.  This enables animation, styling, binding, etc.
        public static readonly DependencyProperty CombinedInfoProperty = DependencyProperty.Register("CombinedInfo", typeof(CombinedTabInfo), typeof(DocumentTabHeaderView), new UIPropertyMetadata(null, new PropertyChangedCallback(CombinedInfoChanged)));
        
        // Using a DependencyProperty as the backing store for OriginalTabText.  This enables animation, styling, binding, etc.
        public static readonly DependencyProperty OriginalTabTextProperty = DependencyProperty.Register("OriginalTabText", typeof(string), typeof(DocumentTabHeaderView), new UIPropertyMetadata(null));

        // Using a DependencyProperty as the backing store for TabHeaderResolver.  This enables animation, styling, binding, etc.
        public static readonly DependencyProperty TabHeaderResolverProperty = DependencyProperty.Register("TabHeaderResolver", typeof(ITabHeaderResolver)
            , typeof(DocumentTabHeaderView)
            , new UIPropertyMetadata(null
                , new PropertyChangedCallback(TabHeaderResolverChanged)));

        public DocumentTabHeaderView()
        {
            InitializeComponent();
        }

        private static void CombinedInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DocumentTabHeaderView host)
            {
                return;
            }

            // A null value returns early, so clearing CombinedInfo leaves OriginalTabText and the
            // current header unchanged.
            if (e.NewValue is not CombinedTabInfo combinedInfo)
            {
                return;
            }

            // Copied before the rebuild so that OriginalTabText matches the info the resolver is
            // about to receive.
            host.OriginalTabText = combinedInfo.OriginalTabText;
            host.RefreshDocumentTabHeader();
        }

        public CombinedTabInfo CombinedInfo
        {
            get => (CombinedTabInfo)GetValue(CombinedInfoProperty);
            set => SetValue(CombinedInfoProperty, value);
        }

        public string OriginalTabText
        {
            get => (string)GetValue(OriginalTabTextProperty);
            set => SetValue(OriginalTabTextProperty, value);
        }

        private void RefreshDocumentTabHeader()
        {
            // Without a resolver nothing changes, including any custom element left by an earlier
            // resolver.
            if (TabHeaderResolver is null)
            {
                return;
            }

            // CombinedInfo may still be null here when the resolver was set first; the resolver
            // receives it as it is.
            UIElement? headerContent = TabHeaderResolver.CreateView(CombinedInfo);
            if (headerContent is not null)
            {
                HeaderTextBlock.Visibility = Visibility.Collapsed;

                // The old element is removed before the new one is added, so ContentGrid holds at
                // most one custom header; if the resolver returns the same instance, it is removed
                // and added back.
                if (_headerContent is UIElement oldHeaderContent)
                {
                    ContentGrid.Children.Remove(oldHeaderContent);
                    _headerContent = null;
                }
                _headerContent = headerContent;

                ContentGrid.Children.Add(_headerContent);
            }
            else
            {
                // A null view from the resolver falls back to the text block and drops any earlier
                // custom element.
                HeaderTextBlock.Visibility = Visibility.Visible;

                if (_headerContent is UIElement oldHeaderContent)
                {
                    ContentGrid.Children.Remove(oldHeaderContent);
                    _headerContent = null;
                }
            }
        }

        private static void TabHeaderResolverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DocumentTabHeaderView host)
            {
                return;
            }

            // Rebuilds with the current CombinedInfo; a new resolver of null makes the rebuild
            // return early and leaves the header as it was.
            host.RefreshDocumentTabHeader();
        }

        public ITabHeaderResolver TabHeaderResolver
        {
            get => (ITabHeaderResolver)GetValue(TabHeaderResolverProperty);
            set => SetValue(TabHeaderResolverProperty, value);
        }

        /// <summary>
        /// Pairs the tab text with a resource key; equality, hashing and Deconstruct use both,
        /// while ToString returns only the text.
        /// </summary>
        public sealed class CombinedTabInfo : IEquatable<CombinedTabInfo>
        {
            public CombinedTabInfo(string originalTabText, string resourceKey)
            {
                OriginalTabText = originalTabText;
                _resourceKey = resourceKey;
            }

            /// <summary>
            /// Copy constructor used by Clone; it copies both fields into a new instance, so later
            /// setter calls on either object leave the other unchanged.
            /// </summary>
            private CombinedTabInfo(CombinedTabInfo original)
            {
                OriginalTabText = original.OriginalTabText;
                _resourceKey = original._resourceKey;
            }

            /// <summary>
            /// A fixed type that is folded into Equals and GetHashCode; because the class is
            /// sealed, it is the same for every instance.
            /// </summary>
            private Type GetEqualityType()
            {
                return typeof(CombinedTabInfo);
            }

            public string OriginalTabText { get; set; }

            private string _resourceKey;

            public string GetResourceKey()
            {
                return _resourceKey;
            }

            public void SetResourceKey(string value)
            {
                _resourceKey = value;
            }

            public override string ToString()
            {
                return OriginalTabText;
            }

            private bool PrintMembers(StringBuilder stringBuilder)
            {
                RuntimeHelpers.EnsureSufficientExecutionStack();
                stringBuilder.Append("OriginalTabText = ");
                stringBuilder.Append(OriginalTabText);
                stringBuilder.Append(", ");
                stringBuilder.Append("Pinned = ");
                stringBuilder.Append(GetResourceKey());
                return true;
            }

            public static bool operator !=(CombinedTabInfo? left, CombinedTabInfo? right)
            {
                return !(left == right);
            }

            public static bool operator ==(CombinedTabInfo? left, CombinedTabInfo? right)
            {
                // The same reference, including two nulls, is equal; otherwise a null left side is
                // unequal, and a non-null one defers to Equals.
                return ReferenceEquals(left, right) || (left is not null && left.Equals(right));
            }

            public override int GetHashCode()
            {
				// Combines the hashes of the type, text and key; both values are settable, so the
				// hash changes whenever either one is modified.
				return (EqualityComparer<Type>.Default.GetHashCode(GetEqualityType()) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OriginalTabText)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_resourceKey);
            }

            public override bool Equals(object? obj) => Equals(obj as CombinedTabInfo);
        
            public bool Equals(CombinedTabInfo? other)
            {
                // The default string comparer is ordinal, so texts and keys must match exactly,
                // case included; two null texts count as equal.
                return ReferenceEquals(this, other) || (other is not null && GetEqualityType() == other.GetEqualityType() && EqualityComparer<string>.Default.Equals(OriginalTabText, other.OriginalTabText) && EqualityComparer<string>.Default.Equals(_resourceKey, other._resourceKey));
            }

            public CombinedTabInfo Clone()
            {
                return new CombinedTabInfo(this);
            }

            /// <summary>
            /// Lets callers write var (text, key) = info; the key is read through GetResourceKey.
            /// </summary>
            public void Deconstruct(out string originalTabText, out string resourceKey)
            {
                originalTabText = OriginalTabText;
                resourceKey = GetResourceKey();
            }
        }
    }
}
