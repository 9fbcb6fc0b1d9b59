/*
 * Defines a root group of seven string configuration values about the operating system and time
 * zone, plus the dispatcher that lets visitors reach them. The group reports its property names
 * through two identical name lists and declares no subgroups or sub-root types. Its
 * VisitorDispatcher property hands callers the shared dispatcher. That dispatcher walks the seven
 * values in the same order as the name lists, or picks one by name. It wraps each value in a
 * string lens whose lambdas call GetValue and SetValue on the live group. Adding a property means
 * updating both name lists and both visit methods together.
 */
namespace Obvilin.BlipData.ObvilinService.Client
{ 
  #region IBlipGroup Implementation
  public class EnvironmentBasicRoot: IBlipDataGroup, IBlipRootGroup
  {
    /// <summary>
    /// These properties are get-only. Values change through SetValue on the returned object, which
    /// is what the dispatcher's lenses do.
    /// </summary>
    public ConfigurationValue<string> OSPlatform { get; }
    public ConfigurationValue<string> OSVersion { get; }
    public ConfigurationValue<string> OSArchitecture { get; }
    public ConfigurationValue<string> OSDistributor { get; }
    public ConfigurationValue<string> OSRelease { get; }
    public ConfigurationValue<string> TZID { get; }
    public ConfigurationValue<string> CurrentUTCOffset { get; }

    public Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher VisitorDispatcher => EnvironmentBasicRootVisitorDispatcher.VisitorDispatcher;
    /// <summary>
    /// Names come from nameof, so renaming a property keeps this list in step at compile time. The
    /// order here matches the visit order in VisitProperties.
    /// </summary>
    System.Collections.Generic.IEnumerable<string> IBlipDataGroup.GetPropertyNamesFromLocalProperties()
    {      
      yield return nameof (OSPlatform);     
      yield return nameof (OSVersion);     
      yield return nameof (OSArchitecture);     
      yield return nameof (OSDistributor);     
      yield return nameof (OSRelease);     
      yield return nameof (TZID);     
      yield return nameof (CurrentUTCOffset);     
    }
    
    /// <summary>
    /// With no subgroups there are no descendant names to add, so this list equals the local one:
    /// the same seven names in the same order.
    /// </summary>
    System.Collections.Generic.IEnumerable<string> IBlipDataGroup.GetDescendantPropertyNamesFromLocalProperties()
    {
      yield return nameof (OSPlatform);
      yield return nameof (OSVersion);
      yield return nameof (OSArchitecture);
      yield return nameof (OSDistributor);
      yield return nameof (OSRelease);
      yield return nameof (TZID);
      yield return nameof (CurrentUTCOffset);
    }
    
    System.Collections.Generic.IEnumerable<IBlipDataGroup> IBlipDataGroup.GetSubGroups()
    {
      // The group is flat, with no child groups and, below, no sub-root types. This matches the
      // dispatcher's empty subgroup lookups.
      yield break;
    }
    
    System.Collections.Generic.IEnumerable<System.Type> IBlipDataGroup.GetLocalSubRootTypes()
    {
      yield break;
    }
    
    IBlipDataGroup IBlipDataGroup.CreateAnother()
    {
      // Returns a fresh instance of the same type rather than a copy, so no property values carry
      // over.
      return new EnvironmentBasicRoot();
    }
    
    bool IBlipDataGroup.CanApplyPropertyDefaults => true;
  }
  #endregion
  #region Group Visitor Dispatcher
  internal class EnvironmentBasicRootVisitorDispatcher : Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher
  {
    /// <summary>
    /// A stateless singleton, handed out by every EnvironmentBasicRoot through its
    /// VisitorDispatcher property.
    /// </summary>
    public static EnvironmentBasicRootVisitorDispatcher VisitorDispatcher { get; } = new EnvironmentBasicRootVisitorDispatcher();
    
    public (IBlipDataGroup group, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher visitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
    {
      // Returns null for any name, since the group has no subgroups to find.
      return null;
    }

    public System.Collections.Generic.IEnumerable<(IBlipDataGroup group, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher visitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
    {
      yield break;
    }
    
    public void VisitProperties(IBlipDataGroup currentGroup, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
    {
      // Other group types are ignored without error, so passing the wrong group produces no visits
      // at all.
      if(currentGroup is EnvironmentBasicRoot group)
      {
        // Each lens captures group. Reading or writing through it later touches this instance's
        // current value, not a snapshot taken here.
        propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.OSPlatform), () => group.OSPlatform.GetValue(), (v) => group.OSPlatform.SetValue(v)), values);
        propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.OSVersion), () => group.OSVersion.GetValue(), (v) => group.OSVersion.SetValue(v)), values);
        propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.OSArchitecture), () => group.OSArchitecture.GetValue(), (v) => group.OSArchitecture.SetValue(v)), values);
        propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.OSDistributor), () => group.OSDistributor.GetValue(), (v) => group.OSDistributor.SetValue(v)), values);
        propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.OSRelease), () => group.OSRelease.GetValue(), (v) => group.OSRelease.SetValue(v)), values);
        propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.TZID), () => group.TZID.GetValue(), (v) => group.TZID.SetValue(v)), values);
        // CurrentUTCOffset is handled as a string like the other six, through the same string lens
        // and VisitStringProperty.
        propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.CurrentUTCOffset), () => group.CurrentUTCOffset.GetValue(), (v) => group.CurrentUTCOffset.SetValue(v)), values);
      }
    }
    
    public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
    {
      if(currentGroup is EnvironmentBasicRoot group)
      {
        // Each name is compared exactly and case-sensitively, and at most one branch runs. A name
        // like "TzId" matches none, so no visitor call is made.
        if(propertyName == nameof(group.OSPlatform))
        {
          propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.OSPlatform), () => group.OSPlatform.GetValue(), (v) => group.OSPlatform.SetValue(v)), values);
        }
        else if(propertyName == nameof(group.OSVersion))
        {
          propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.OSVersion), () => group.OSVersion.GetValue(), (v) => group.OSVersion.SetValue(v)), values);
        }
        else if(propertyName == nameof(group.OSArchitecture))
        {
          propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.OSArchitecture), () => group.OSArchitecture.GetValue(), (v) => group.OSArchitecture.SetValue(v)), values);
        }
        else if(propertyName == nameof(group.OSDistributor))
        {
          propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.OSDistributor), () => group.OSDistributor.GetValue(), (v) => group.OSDistributor.SetValue(v)), values);
        }
        else if(propertyName == nameof(group.OSRelease))
        {
          propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.OSRelease), () => group.OSRelease.GetValue(), (v) => group.OSRelease.SetValue(v)), values);
        }
        else if(propertyName == nameof(group.TZID))
        {
          propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.TZID), () => group.TZID.GetValue(), (v) => group.TZID.SetValue(v)), values);
        }
        else if(propertyName == nameof(group.CurrentUTCOffset))
        {
          // This is the last branch and no else follows, so an unmatched name is dropped silently
          // rather than reported.
          propertyVisitor.VisitStringProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropString<EnvironmentBasicRoot>.Create(group, nameof(group.CurrentUTCOffset), () => group.CurrentUTCOffset.GetValue(), (v) => group.CurrentUTCOffset.SetValue(v)), values);
        }       
      }
    }
  }
  #endregion
}
