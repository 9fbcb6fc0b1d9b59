namespace Obvilin.ClientCommon.WPF
{
    using System.Linq;
    using System.Windows.Controls;
    using Obvilin.ProviderInterface;

    /// <summary>
    /// What a detector gives the management screens: its rule scope editor, which observation
    /// fields get the standard text condition in the access log, and its own conditions there.
    /// </summary>
    public interface IDetectorUIInterface<TRule, TObservation>
    {
        IRuleScopeEditingUserControl<TRule> GetRuleScopeEditor();
        bool ShouldProvideStandardConditionEditorForObservationField(string storeName);
        /// <summary>
        /// Null when the detector has none.
        /// </summary>
        IConditionEditing<TObservation>[] GetConditionEditors();
    }

    /// <summary>
    /// A condition the access log can add, with the text of its menu entry.
    /// </summary>
    public interface IConditionEditing<TObservation>
    {
        string AddDescription { get; }
        IConditionEditingUserControl<TObservation> MakeNewEditingControl();
    }

    /// <summary>
    /// The control of one access log condition; it filters observations of its own type and
    /// passes others through.
    /// </summary>
    public interface IConditionEditingUserControl<TObservation>
    {
        IQueryable<TQueryObservation> ApplyConditions<TQueryObservation>(IQueryable<TQueryObservation> input) where TQueryObservation : BaseObservation;
        void ResetControl();
        UserControl Control { get; }
    }
}
