/*
 * Pairs a docking DocumentWindow with a typed FrameworkElement, and both getters return the values
 * it was created with.
 */
using System.Windows;
using ActiproSoftware.Windows.Controls.Docking;

internal sealed record DocumentPair<TElement>(DocumentWindow DocumentWindow, TElement Element)
	where TElement : FrameworkElement
{
	public DocumentWindow GetDocumentWindow() => DocumentWindow;

	public TElement GetElement() => Element;
}
