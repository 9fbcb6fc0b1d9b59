/*
 * Exposes the two leaf properties of a DistributedBlocksInfoStatusRoot group to visitors. It has
 * no subgroups. A caller takes the shared instance, then either walks both properties with
 * VisitProperties or targets one by name with VisitSpecificProperty. Each call wraps the property
 * in a lens whose getter and setter lambdas capture the group, so the visitor reads and writes the
 * live value through GetValue and SetValue. Subgroup lookup and enumeration always come back
 * empty.
 */
namespace Obvilin.BlipData.ObvilinService.Client
{ 
  #region Group Visitor Dispatcher
  internal class DistributedBlocksInfoStatusRootVisitorDispatcher : Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher
  {
    /// <summary>
    /// The dispatcher holds no fields, so one shared instance can serve every group of this type.
    /// </summary>
    public static DistributedBlocksInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new DistributedBlocksInfoStatusRootVisitorDispatcher();
    
    public (IBlipDataGroup group, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher visitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
    {
      // Returns null for any name, because this group has no subgroups.
      return null;
    }

    public System.Collections.Generic.IEnumerable<(IBlipDataGroup group, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher visitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
    {
      yield break;
    }
    
    public void VisitProperties(IBlipDataGroup currentGroup, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
    {
      // A group of any other type is silently skipped and no visitor call is made.
      if(currentGroup is DistributedBlocksInfoStatusRoot group)
      {
        propertyVisitor.VisitLongProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropLong<DistributedBlocksInfoStatusRoot>.Create(group, nameof(group.BucketID), () => group.BucketID.GetValue(), (v) => group.BucketID.SetValue(v)), values);
        propertyVisitor.VisitGuidProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropGuid<DistributedBlocksInfoStatusRoot>.Create(group, nameof(group.LicenseGroupIDScope), () => group.LicenseGroupIDScope.GetValue(), (v) => group.LicenseGroupIDScope.SetValue(v)), values);
      }
    }
    
    public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
    {
      if(currentGroup is DistributedBlocksInfoStatusRoot group)
      {
        // Names are compared case-sensitively and ordinally. An unknown name, such as "bucketid",
        // falls through every branch and nothing is visited.
        if(propertyName == nameof(group.BucketID))
        {
          propertyVisitor.VisitLongProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropLong<DistributedBlocksInfoStatusRoot>.Create(group, nameof(group.BucketID), () => group.BucketID.GetValue(), (v) => group.BucketID.SetValue(v)), values);
        }
        else if(propertyName == nameof(group.LicenseGroupIDScope))
        {
          propertyVisitor.VisitGuidProperty(currentGroup, group, Obvilin.Service.Shared.BlipData.LensPropGuid<DistributedBlocksInfoStatusRoot>.Create(group, nameof(group.LicenseGroupIDScope), () => group.LicenseGroupIDScope.GetValue(), (v) => group.LicenseGroupIDScope.SetValue(v)), values);
        }       
      }
    }
  }
  #endregion
}
