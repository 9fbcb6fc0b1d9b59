/*
 * Exposes the seven string fields of an EnvironmentBasicRoot group to a property visitor, either
 * all together or one chosen by name, and reports no child groups. For each field it builds a lens
 * from the group, the field name, a getter over the field's current value and a setter that writes
 * through the group's value holder. That lens is then passed to the visitor's VisitStringProperty.
 * VisitProperties passes every field in a fixed order, while VisitSpecificProperty passes at most
 * one. Groups of any other type are ignored without error.
 */
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System.Collections;
using System.Collections.Immutable;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
  internal class EnvironmentBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
  {
    /// <summary>
    /// A single shared instance is enough because the class keeps no state between calls.
    /// </summary>
    public static EnvironmentBasicRootVisitorDispatcher VisitorDispatcher { get; } = new EnvironmentBasicRootVisitorDispatcher();

    /// <summary>
    /// A leaf group: no path resolves to a child, whatever the input.
    /// </summary>
    public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(
      IHasGroupPath currentGroup,
      string group)
    {
      return null;
    }

    /// <summary>
    /// Yields an empty sequence, never null, so callers can iterate it without a check.
    /// </summary>
    public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(
      IHasGroupPath currentGroup)
    {
      yield break;
    }

    /// <summary>
    /// Calls the visitor seven times, in the order OSPlatform, OSVersion, OSArchitecture,
    /// OSDistributor, OSRelease, TZID, CurrentUTCOffset.
    /// </summary>
    public void VisitProperties(
      IHasGroupPath currentGroup,
      IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
      IBlipDataGroupPropertyVisitorDispatcherModelValues values)
    {
      if (currentGroup is EnvironmentBasicRoot g)
      {
        // The getter closes over g and reads g.OSPlatform.Value each time it runs, so a lens kept
        // after this call sees later updates. The setter casts the holder to the concrete
        // ValueHolder, which throws InvalidCastException for any other IHasValueHolder
        // implementation. It then updates the mutable entry keyed "OSPlatform", which must match
        // the name given to the lens.
        propertyVisitor.VisitStringProperty(
          currentGroup,
          g,
          LensPropString<EnvironmentBasicRoot>.Create(
            g,
            "OSPlatform",
            () => g.OSPlatform.Value,
            v =>
            { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("OSPlatform").Update(v); }
          ),
          values);
        // Same shape as above: in each block the lens name, the field the getter reads and the
        // holder key must all name the same property, here OSVersion in all three places.
        propertyVisitor.VisitStringProperty(
          currentGroup,
          g,
          LensPropString<EnvironmentBasicRoot>.Create(
            g,
            "OSVersion",
            () => g.OSVersion.Value,
            v =>
            { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("OSVersion").Update(v); }
          ),
          values);
        propertyVisitor.VisitStringProperty(
          currentGroup,
          g,
          LensPropString<EnvironmentBasicRoot>.Create(
            g,
            "OSArchitecture",
            () => g.OSArchitecture.Value,
            v =>
            { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("OSArchitecture").Update(v); }
          ),
          values);
        propertyVisitor.VisitStringProperty(
          currentGroup,
          g,
          LensPropString<EnvironmentBasicRoot>.Create(
            g,
            "OSDistributor",
            () => g.OSDistributor.Value,
            v =>
            { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("OSDistributor").Update(v); }
          ),
          values);
        propertyVisitor.VisitStringProperty(
          currentGroup,
          g,
          LensPropString<EnvironmentBasicRoot>.Create(
            g,
            "OSRelease",
            () => g.OSRelease.Value,
            v =>
            { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("OSRelease").Update(v); }
          ),
          values);
        propertyVisitor.VisitStringProperty(
          currentGroup,
          g,
          LensPropString<EnvironmentBasicRoot>.Create(
            g,
            "TZID",
            () => g.TZID.Value,
            v =>
            { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("TZID").Update(v); }
          ),
          values);
        // CurrentUTCOffset is passed as a plain string like the others, and nothing here parses or
        // checks its format.
        propertyVisitor.VisitStringProperty(
          currentGroup,
          g,
          LensPropString<EnvironmentBasicRoot>.Create(
            g,
            "CurrentUTCOffset",
            () => g.CurrentUTCOffset.Value,
            v =>
            { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("CurrentUTCOffset").Update(v); }
          ),
          values);
      }
    }

    /// <summary>
    /// Compares propertyName against the seven field names with ordinal, case-sensitive equality.
    /// An unknown name such as "osplatform", a null name, or a group of another type leads to no
    /// visitor call and no exception.
    /// </summary>
    public void VisitSpecificProperty(
      IHasGroupPath currentGroup,
      string propertyName,
      IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
      IBlipDataGroupPropertyVisitorDispatcherModelValues values)
    {
      if (currentGroup is EnvironmentBasicRoot g)
      {
        if (propertyName == "OSPlatform")
        {
          // Builds the same lens that VisitProperties builds for this field, so a visitor receives
          // identical arguments from either entry point.
          propertyVisitor.VisitStringProperty(
            currentGroup,
            g,
            LensPropString<EnvironmentBasicRoot>.Create(
              g,
              "OSPlatform",
              () => g.OSPlatform.Value,
              v =>
              { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("OSPlatform").Update(v); }
            ),
            values);
        }
        else if (propertyName == "OSVersion")
        {
          propertyVisitor.VisitStringProperty(
            currentGroup,
            g,
            LensPropString<EnvironmentBasicRoot>.Create(
              g,
              "OSVersion",
              () => g.OSVersion.Value,
              v =>
              { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("OSVersion").Update(v); }
            ),
            values);
        }
        else if (propertyName == "OSArchitecture")
        {
          propertyVisitor.VisitStringProperty(
            currentGroup,
            g,
            LensPropString<EnvironmentBasicRoot>.Create(
              g,
              "OSArchitecture",
              () => g.OSArchitecture.Value,
              v =>
              { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("OSArchitecture").Update(v); }
            ),
            values);
        }
        else if (propertyName == "OSDistributor")
        {
          propertyVisitor.VisitStringProperty(
            currentGroup,
            g,
            LensPropString<EnvironmentBasicRoot>.Create(
              g,
              "OSDistributor",
              () => g.OSDistributor.Value,
              v =>
              { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("OSDistributor").Update(v); }
            ),
            values);
        }
        else if (propertyName == "OSRelease")
        {
          propertyVisitor.VisitStringProperty(
            currentGroup,
            g,
            LensPropString<EnvironmentBasicRoot>.Create(
              g,
              "OSRelease",
              () => g.OSRelease.Value,
              v =>
              { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("OSRelease").Update(v); }
            ),
            values);
        }
        else if (propertyName == "TZID")
        {
          propertyVisitor.VisitStringProperty(
            currentGroup,
            g,
            LensPropString<EnvironmentBasicRoot>.Create(
              g,
              "TZID",
              () => g.TZID.Value,
              v =>
              { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("TZID").Update(v); }
            ),
            values);
        }
        else if (propertyName == "CurrentUTCOffset")
        {
          // This is the last branch, and any name not matched in the chain above is dropped
          // silently.
          propertyVisitor.VisitStringProperty(
            currentGroup,
            g,
            LensPropString<EnvironmentBasicRoot>.Create(
              g,
              "CurrentUTCOffset",
              () => g.CurrentUTCOffset.Value,
              v =>
              { ((ValueHolder)((IHasValueHolder)g).ValueHolder).GetMutableValue<string>("CurrentUTCOffset").Update(v); }
            ),
            values);
        }
      }
    }
  }
}
