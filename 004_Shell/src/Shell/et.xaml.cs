/*
 * A WPF user control that maps a nullable bool onto three options, null, false and true, and turns
 * the current choice into a condition record. SetContext supplies the condition, the change
 * notifier and the read-only flag. After that, any option becoming checked calls the notifier, and
 * GetSnapshot reads the choice back through GetSelectedState.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Obvilin.Service.Shared;

namespace Shell;

public sealed partial class TriStateSelector : UserControl, ICriteriaNode
{
    /// <summary>
    /// Stays null until SetContext runs; while it is null, GetSnapshot returns no record and one
    /// validation message.
    /// </summary>
    private ConditionContext? attribute = null!;
    private IChangeNotifier changeNotifier = null!;

    private bool isReadOnly = false;

    public TriStateSelector()
    {
        this.InitializeComponent();

        this.NullOption.Checked += this.OnOptionChecked;
        this.FalseOption.Checked += this.OnOptionChecked;
        this.TrueOption.Checked += this.OnOptionChecked;
    }

    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    private void OnOptionChecked(object sender, RoutedEventArgs e)
    {
        // Uses the notifier from SetContext, so SetContext must run before any option is checked,
        // including a check made through SetSelectedState.
        this.changeNotifier.NotifyChanged();
    }

    public void SetSelectedState(bool? state)
    {
        if (state.HasValue)
        {
            if (state.Value)
            {
                this.TrueOption.IsChecked = true;
            }
            else
            {
                this.FalseOption.IsChecked = true;
            }
        }
        else
        {
            this.NullOption.IsChecked = true;
        }
    }

    public bool? GetSelectedState()
    {
        // Anything other than null or true reads as false, including the case where no option is
        // checked at all.
        if (NullOption.IsChecked is true)
        {
            return null;
        }
        else if (TrueOption.IsChecked is true)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    EditorMetadata? ICriteriaNode.GetProvider()
    {
        return null;
    }

    public (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) GetSnapshot()
    {
        var current = this.attribute;
        if (current != null)
        {
            var state = this.GetSelectedState();
            if (state.HasValue)
            {
                return (new ServiceConfigRecord(current.DetectorInfoId, current.Identifier, CombineMode.Custom, new BoolLiteral(state.Value), ConditionComponentFieldOperatorFlags.None, null), ImmutableList<ValidationMessage>.Empty);
            }
            else
            {
                // The null choice is encoded as a not-applicable, inverted true literal rather
                // than as a bool value.
                return (new ServiceConfigRecord(current.DetectorInfoId, current.Identifier, CombineMode.NotApplicable, new BoolLiteral(true), ConditionComponentFieldOperatorFlags.Invert, null), ImmutableList<ValidationMessage>.Empty);
            }
        }
        else
        {
            return (null, ImmutableList.Create(new ValidationMessage("no recently blocked predicted targets was selected")));
        }
    }

    public void SetContext(ConditionContext attribute, IChangeNotifier changeNotifier, bool isReadOnly)
    {
        this.attribute = attribute;
        this.changeNotifier = changeNotifier;
        this.isReadOnly = isReadOnly;

        // In read-only mode all three options are disabled, so the user cannot change the choice.
        this.NullOption.IsEnabled = !this.isReadOnly;
        this.FalseOption.IsEnabled = !this.isReadOnly;
        this.TrueOption.IsEnabled = !this.isReadOnly;
    }
}
