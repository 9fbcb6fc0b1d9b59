/*
 * A WPF user control with two dependency properties: an optional static-model key override and a
 * pair of models. Whenever WPF reports a change to either one, its static change callback calls
 * UpdateUIElements on the panel. SetValueText writes straight into the ValueText element defined
 * in the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Obvilin.Service.Shared;

namespace Shell;

public sealed partial class DataModelPanel : UserControl
{
    #region ATTRIBUTES

    /// <summary>
    /// No default value is supplied, so the property starts out null until a binding or setter
    /// assigns a key.
    /// </summary>
    public static readonly DependencyProperty OverrideStaticDataModelProperty = DependencyProperty.Register(nameof(OverrideStaticDataModel), typeof(StaticModelKey), typeof(DataModelPanel), new UIPropertyMetadata(propertyChangedCallback: OverrideStaticDataModelPropertyChangedCallback));

    #endregion
    #region CONSTRUCTORS

    public DataModelPanel()
    {
        // This must run first, because it creates XAML elements such as ValueText that
        // SetValueText depends on.
        InitializeComponent();
    }

    #endregion
    #region PROPERTIES

    public static readonly DependencyProperty CombinedDataModelProperty = DependencyProperty.Register(nameof(CombinedDataModel), typeof(ModelPair), typeof(DataModelPanel), new UIPropertyMetadata(propertyChangedCallback: CombinedDataModelPropertyChangedCallback));

    public StaticModelKey? OverrideStaticDataModel { get => (StaticModelKey?)GetValue(OverrideStaticDataModelProperty); set => SetValue(OverrideStaticDataModelProperty, value); }

    public ModelPair CombinedDataModel { get => (ModelPair)GetValue(CombinedDataModelProperty); set => SetValue(CombinedDataModelProperty, value); }

    #endregion
    #region METHODS

    private static void OverrideStaticDataModelPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The pattern match only refreshes when the changed object is this panel type. Any other
        // DependencyObject is ignored.
        if (d is DataModelPanel dataModelPanel)
            dataModelPanel.UpdateUIElements();
    }

    private static void CombinedDataModelPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DataModelPanel dataModelPanel)
            dataModelPanel.UpdateUIElements();
    }

    private void SetValueText(string text)
    {
        ValueText.Text = text;
    }

    #endregion
    #region TYPES

    public sealed record ModelPair(NodeConnectionViewModel StaticModel, Lifetime CombinedModel);

    public sealed record StaticModelKey(string Key);

    #endregion
}
