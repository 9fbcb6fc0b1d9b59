/*
 * Shows one extra field of a detector as a UI element chosen by the field's value kind and range.
 * Once the view is activated it watches DetectorType and Field, and each change is handled on the
 * UI dispatcher, where HandleNewTuple replaces Content with a new child control whose binding goes
 * through a shared converter that carries the field and detector as its parameter.
 * FormatExtraFieldValue is a separate static helper that turns one observation's matching extra
 * field into display text, applying any value overrides from the field's metadata.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ReactiveUI;
using Shell;
using Obvilin.Service.Shared;

internal sealed class DetectorFieldView : ContentControl, IActivatableView
{
    public static readonly DependencyProperty DetectorTypeProperty =
        DependencyProperty.Register(nameof(DetectorType), typeof(DetectorTypeModel), typeof(DetectorFieldView),
            new PropertyMetadata(null));
    public DetectorTypeModel DetectorType
    {
        get => (DetectorTypeModel)this.GetValue(DetectorTypeProperty);
        set => this.SetValue(DetectorTypeProperty, value);
    }
    
    public static readonly DependencyProperty FieldProperty =
        DependencyProperty.Register(nameof(Field), typeof(ExtraFieldModel), typeof(DetectorFieldView),
            new PropertyMetadata(null));
    public ExtraFieldModel Field
    {
        get => (ExtraFieldModel)this.GetValue(FieldProperty);
        set => this.SetValue(FieldProperty, value);
    }
    
    public DetectorFieldView()
    {
        // The wrapper itself takes no keyboard focus; only the generated child can.
        Focusable = false;
        
        // The subscription lives only while the view is activated and is disposed on deactivation.
        this.WhenActivated(CompositeDisposable =>
        {
            this
                .WhenAnyValue(s => s.DetectorType, s => s.Field)
                .ObserveOn(Dispatcher)
                .Subscribe(HandleNewTuple)
                .DisposeWith(CompositeDisposable);
        });
    }

    /// <summary>
    /// One converter instance is shared by every view; per-binding data travels in
    /// ConverterParameter instead.
    /// </summary>
    private static readonly FieldValueConverter s_fieldValueConverter = new();
    
    public static string FormatExtraFieldValue(BlipObservation blipObservation, DetectorTypeModel detectorType, ExtraFieldModel field)
    {
        // Observations of another type yield an empty string.
        if (blipObservation.ObservationTypeIdentifier == detectorType.Identifier)
        {
            // Only the first entry with the matching key is used, so duplicate keys are ignored.
            var extraFieldMaybe =
                blipObservation
                    .ExtraFields
                    .FirstOrDefault(s => s.Key == field.Identifier);
            
            if (extraFieldMaybe is not null)
            {
                if (extraFieldMaybe is BlipExtraFieldStringValue extraFieldStringValue &&
                    field.GetValueType() == ExtraFieldKind.String)
                {
                    var stringValue = extraFieldStringValue.Value;
                    
                    // Overrides apply only when the field has a value group with an identifier and
                    // non-null metadata; a null DisplayName falls back to the raw string.
                    if (field.ValueGroup?.Identifier is not null &&
                        field.Metadata is { } conversionGroup &&
                        conversionGroup.GetOverrides().TryGetValue(stringValue, out var mapped))
                    {
                        return mapped.DisplayName ?? stringValue;
                    }

                    return stringValue;
                }
                
                if (extraFieldMaybe is BlipExtraFieldLongValue extraFieldLongValue &&
                      field.GetValueType() == ExtraFieldKind.Long)
                {
                    var longValue = extraFieldLongValue.Value;

                    // The lookup key is formatted with the invariant culture, so -5 is looked up
                    // as "-5" whatever the UI culture.
                    if (field.ValueGroup?.Identifier is not null &&
                        field.Metadata is { } conversionGroup &&
                        conversionGroup.GetOverrides().TryGetValue(
                            longValue.ToString(CultureInfo.InvariantCulture), out var mapped))
                    {
                        // Without a display name, the boxed number's own text is returned.
                        return (mapped.DisplayName ?? (object)longValue).ToString();
                    }
                    
                    return longValue.ToString();
                }

                if (extraFieldMaybe is BlipExtraFieldBooleanValue extraFieldBooleanValue &&
                    field.GetValueType() == ExtraFieldKind.Boolean)
                {
                    return extraFieldBooleanValue.Value.ToString();
                }

                if (extraFieldMaybe is BlipExtraFieldTimestampUTCValue extraFieldTimestampValue && field.GetValueType() == ExtraFieldKind.TimestampUTC)
                {
                    // Timestamps are always formatted with the en-US culture, independent of the
                    // current UI culture.
                    return extraFieldTimestampValue.Value.ToString(CultureInfo.GetCultureInfo("en-US"));
                }
            }
        }

        // Reached when the type, key or value kind does not match.
        return string.Empty;
    }

    private void HandleNewTuple(
        (DetectorTypeModel? DetectorType, ExtraFieldModel? Field) args)
    {
        var (
            detectorType,
            field
            ) = args;

        // If either value is null, or the kind matches no branch below, the previous Content is
        // kept.
        if (detectorType is not null && field is not null)
        {
            // With no Path or Source, the binding targets the child's inherited DataContext as a
            // whole.
            var binding = new Binding
            {
                Converter = s_fieldValueConverter,
                ConverterParameter = (new ConverterArguments(field, detectorType))
            };

            if (field.GetValueType() == ExtraFieldKind.String)
            {
                // The IP-address check comes first, and each special case returns once Content is
                // set.
                if (field.GetRange() is FieldCharacteristic.IPAddress)
                {
                    Content = new IpAddressInfoView();
                    ((IpAddressInfoView)Content).SetBinding(IpAddressInfoView.IPAddressStringProperty, binding);
                    return;
                }

                if (field.GetRange() is FieldCharacteristic.ISO3166_1CountryCode)
                {
                    Content = new CountryFlagControl();
                    ((CountryFlagControl)Content).SetBinding(CountryFlagControl.CountryCodeProperty, binding);
                    return;
                }

                // Zero padding removes the Label's default inner spacing around the value.
                var stringFieldLabel = new Label { Padding = new Thickness(0)};
                stringFieldLabel.SetBinding(ContentProperty, binding);
                Content = stringFieldLabel;
            }
            else if (field.GetValueType() == ExtraFieldKind.Boolean)
            {
                var booleanField = new ContentPresenter();
                booleanField.SetBinding(ContentProperty, binding);
                Content = booleanField;
            }
            else if (field.GetValueType() == ExtraFieldKind.Long)
            {
                var longField = new ContentPresenter();
                longField.SetBinding(ContentProperty, binding);
                Content = longField;
            }
            else if (field.GetValueType() == ExtraFieldKind.TimestampUTC)
            {
                var longField = new ContentPresenter();
                longField.SetBinding(ContentProperty, binding);
                Content = longField;
            }
        }
    }
}
