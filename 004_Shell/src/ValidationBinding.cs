/*
 * Links a control and a validation kind to a callback that displays validation notes, built either
 * from a plain callback or from a validation container. The container form writes each note's text
 * and visibility into the container and keeps its header and footer parts; the callback form
 * leaves those null. Notify passes a note straight to whichever callback was chosen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

internal sealed class ValidationBinding<TControl, TKind, TLevel>
    where TControl : Control
    where TKind : struct, Enum
    where TLevel : struct, Enum
{
    private Action<StyledText> applyNote;
    private TControl control;
    private TKind kind;
    private Func<bool, TControl, TLevel?, StyledText> noteFactory;
    private Shell.ValidationNoteView noteSource;
    private Shell.ValidationNoteControl infoSource;

    public ValidationBinding(Action<StyledText> applyNote, TControl control, TKind kind, Action<bool, TControl, ValidationError> errorHandler, Func<bool, TControl, TLevel?, StyledText> noteFactory)
    {
        this.applyNote = applyNote;
        this.control = control;
        this.kind = kind;
        this.noteFactory = noteFactory;
    }

    public ValidationBinding(Shell.ValidationContainer container, TControl control, TKind kind, Func<bool, TControl, TLevel?, StyledText> noteFactory)
    {
        // Only the note's text and its visibility flag reach the container; any other styling in
        // the note is not passed on.
        this.applyNote = note => container.ValidationNoteInfo = (note.Text, note.IsVisible());
        this.noteSource = container.FindHeader();
        this.infoSource = container.FindFooter();
        this.control = control;
        this.kind = kind;
        this.noteFactory = noteFactory;
    }

    public Shell.ValidationNoteView GetNoteSource()
    {
        return this.noteSource;
    }

    public Shell.ValidationNoteControl GetInfoSource()
    {
        return this.infoSource;
    }

    public void Notify(StyledText note)
    {
        this.applyNote(note);
    }

    private static T FindLogicalAncestor<T>(DependencyObject start) where T : DependencyObject
    {
        // The search starts at the element itself, so a start of type T is returned as is. It then
        // walks logical parents up to the root and returns null when none matches; start must not
        // be null.
        DependencyObject current = start;

        do
        {
            if (current is T match)
            {
                return match;
            }

            DependencyObject parent = LogicalTreeHelper.GetParent(current);
            current = parent;
        } while (current != null);
        return null;
    }

    private static T FindVisualAncestor<T>(DependencyObject start) where T : DependencyObject
    {
        // Same inclusive walk as the logical search, but it follows visual parents instead.
        DependencyObject current = start;

        do
        {
            if (current is T match)
            {
                return match;
            }

            DependencyObject parent = VisualTreeHelper.GetParent(current);
            current = parent;
        } while (current != null);
        return null;
    }
}
