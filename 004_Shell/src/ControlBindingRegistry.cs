/*
 * Keeps per-owner records of validation bindings for WPF controls. Creating a binding records the
 * control and finds the validation container that governs it by walking up the element tree. It
 * then builds a ValidationBinding and indexes its info control and note view by control, along
 * with maps between controls and keys in both directions. Each binding's ApplyBinding callback is
 * collected in creation order. The array overloads repeat single creation, and
 * GetRegisteredControls exposes every recorded control, including ones passed only to
 * RegisterControl.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Shell;

internal sealed partial class ControlBindingRegistry<TOwner, TKey, TNote>
    where TOwner : Control, IControlBinding<TKey, TNote>
    where TKey : struct, Enum
    where TNote : struct, Enum
{
    private readonly TOwner owner;
    /// <summary>
    /// Collects each binding's ApplyBinding callback in the order the bindings were created.
    /// </summary>
    private readonly List<Action<ValidationExtensions.ValidationBinder<TOwner, TKey, TNote>>> binders = new List<Action<ValidationExtensions.ValidationBinder<TOwner, TKey, TNote>>>();
    private readonly Dictionary<Control, ValidationNoteControl> infoControls = new Dictionary<Control, ValidationNoteControl>();
    private readonly Dictionary<Control, ValidationNoteView> noteViews = new Dictionary<Control, ValidationNoteView>();
    /// <summary>
    /// When several controls are bound to one key, the last one wins here, while keysByControl
    /// keeps an entry for every control, so the two maps can differ in size.
    /// </summary>
    private readonly Dictionary<TKey, Control> controlsByKey = new Dictionary<TKey, Control>();
    private readonly Dictionary<Control, TKey> keysByControl = new Dictionary<Control, TKey>();
    /// <summary>
    /// Allows duplicates: a control bound or registered twice appears twice here, while each
    /// dictionary keeps only one entry for it.
    /// </summary>
    private readonly List<Control> controls = new List<Control>();

    public ControlBindingRegistry(TOwner owner)
    {
        this.owner = owner;
    }

    /// <summary>
    /// Records the control only; it gets no binding, key, info control or note view.
    /// </summary>
    internal void RegisterControl<TControl>(TControl control) where TControl : Control
    {
        controls.Add(control);
    }

    internal ValidationBinding<TControl, TKey, TNote> CreateBinding<TControl>(TControl control, TKey key, Func<bool, TControl, TNote?, StyledText> formatter) where TControl : Control
    {
        var context = new BindingContext<TControl>();
        context.control = control;
        context.key = key;
        context.formatter = formatter;
        controls.Add(control);

        // The container is null when neither the control nor any ancestor reached by the walk is,
        // or names through its attached OwnerProperty, a ValidationContainer.
        ValidationContainer container = ResolveAccessOverride(owner, control);
        context.binding = new ValidationBinding<TControl, TKey, TNote>(container, control, key, formatter);

        infoControls[control] = context.binding.GetInfoSource();
        noteViews[control] = context.binding.GetNoteSource();
        controlsByKey[key] = control;
        keysByControl[control] = key;
        binders.Add(context.ApplyBinding);
        return context.binding;
    }

    private ValidationContainer ResolveAccessOverride<TControl>(TOwner host, TControl control) where TControl : Control
    {
        return FindAccessOverride(control);
    }

    private DependencyObject GetRootElement(UIElement element)
    {
        if (element is FrameworkElement frameworkElement && frameworkElement.Parent is UIElement parent)
        {
            return GetRootElement(parent);
        }
        if (LogicalTreeHelper.GetParent(element) is UIElement logicalParent)
        {
            return GetRootElement(logicalParent);
        }
        if (VisualTreeHelper.GetParent(element) is UIElement visualParent)
        {
            return GetRootElement(visualParent);
        }
        return element;
    }

    /// <summary>
    /// Returns the nearest match, checking the element itself and then its attached OwnerProperty
    /// before climbing. The climb tries FrameworkElement.Parent first, then the logical parent,
    /// then the visual parent. It follows only parents that are UIElements, and it returns null
    /// once none is left.
    /// </summary>
    private ValidationContainer FindAccessOverride(UIElement element)
    {
        if (element is ValidationContainer container)
        {
            return container;
        }
        if (element.GetValue(ValidationContainer.OwnerProperty) is ValidationContainer attached)
        {
            return attached;
        }
        if (element is FrameworkElement frameworkElement && frameworkElement.Parent is UIElement parent)
        {
            return FindAccessOverride(parent);
        }
        if (LogicalTreeHelper.GetParent(element) is UIElement logicalParent)
        {
            return FindAccessOverride(logicalParent);
        }
        if (VisualTreeHelper.GetParent(element) is UIElement visualParent)
        {
            return FindAccessOverride(visualParent);
        }
        return null;
    }

    /// <summary>
    /// Binds every target to the same key, so controlsByKey ends up holding the last target: for
    /// targets [a, b] and key K, K maps to b, while both a and b map back to K.
    /// </summary>
    internal void CreateBinding<TControl>(TControl[] targets, TKey key, Func<bool, TControl, TNote?, StyledText> formatter) where TControl : Control
    {
        foreach (TControl target in targets)
        {
            CreateBinding<TControl>(target, key, formatter);
        }
    }

    internal void CreateBinding<TControl>((TControl, TKey)[] targets, Func<bool, TControl, TNote?, StyledText> formatter) where TControl : Control
    {
        foreach ((TControl target, TKey key) in targets)
        {
            CreateBinding<TControl>(target, key, formatter);
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so controls registered later still show through.
    /// </summary>
    internal IReadOnlyList<Control> GetRegisteredControls()
    {
        return controls;
    }
}
