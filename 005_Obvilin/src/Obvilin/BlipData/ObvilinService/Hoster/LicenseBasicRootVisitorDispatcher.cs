/*
 * Exposes the properties of a LicenseBasicRoot group to a property visitor, one lens per property.
 * Each lens pairs a getter and a setter that read and update the matching hosted value on the
 * group passed in, so a visitor can read or write through it without knowing the group's type. The
 * group has no sub-groups, so both sub-group lookups come back empty. VisitProperties walks all
 * five properties in a fixed order, while VisitSpecificProperty picks one by name. A group of any
 * other type is ignored.
 */
#pragma warning disable 612
#pragma warning disable 618
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
namespace Obvilin.BlipData.ObvilinService.Hoster {
  internal class LicenseBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher {
    public LicenseBasicRootVisitorDispatcher() {
    }
    /// <summary>
    /// Shared instance; the class keeps no fields, so one instance can serve every group.
    /// </summary>
    public static LicenseBasicRootVisitorDispatcher VisitorDispatcher { get; } = new LicenseBasicRootVisitorDispatcher();
    public (IBlipDataGroup CurrentGroup, IBlipDataGroupVisitorDispatcher Dispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string @group) {
      // A lookup by any name returns null, since this group has no sub-groups.
      return default((IBlipDataGroup CurrentGroup, IBlipDataGroupVisitorDispatcher Dispatcher)?);
    }
    public IEnumerable<(IBlipDataGroup CurrentGroup, IBlipDataGroupVisitorDispatcher Dispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup) {
      if(currentGroup is LicenseBasicRoot group) {
      }
      // The enumeration ends here without yielding anything, whatever group is passed.
      yield break;
    }
    public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
      if(currentGroup is LicenseBasicRoot group) {
        // The ! marks only silence nullable warnings; a null token value still passes through the
        // lens unchanged at run time.
        propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<LicenseBasicRoot>.Create(group, "CurrentLicenseToken", () => group.CurrentLicenseToken.Value!, v => group.CurrentLicenseToken.Update(v!)), values);
        propertyVisitor.VisitGuidProperty(currentGroup, group, LensPropGuid<LicenseBasicRoot>.Create(group, "AccountID", () => group.AccountID.Value, v => group.AccountID.Update(v)), values);
        // Besides the getter and setter, the shape lens gets a factory that builds a blank
        // LicenseStatus through CreateBlankSlate.
        propertyVisitor.VisitShapeProperty(currentGroup, group, LensPropShape<LicenseBasicRoot, LicenseStatus>.Create(group, "LicenseStatus", () => group.LicenseStatus.Value!, v => group.LicenseStatus.Update(v!), () => LicenseStatus.CreateBlankSlate()), values);
        propertyVisitor.VisitBoolProperty(currentGroup, group, LensPropBool<LicenseBasicRoot>.Create(group, "ProblemReachingLicenseServer", () => group.ProblemReachingLicenseServer.Value, v => group.ProblemReachingLicenseServer.Update(v)), values);
        // The order of these five calls is the order in which a visitor meets the properties.
        propertyVisitor.VisitDateTimeUTCProperty(currentGroup, group, LensPropDateTimeUTC<LicenseBasicRoot>.Create(group, "AllowRunningUntil", () => group.AllowRunningUntil.Value, v => group.AllowRunningUntil.Update(v)), values);
      }
    }
    public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
      if(currentGroup is LicenseBasicRoot group) {
        // Names are matched exactly and case-sensitively, so "accountid" hits no case and the
        // method returns without visiting anything.
        switch(propertyName) {
          case "CurrentLicenseToken": propertyVisitor.VisitStringProperty(currentGroup, group, LensPropString<LicenseBasicRoot>.Create(group, "CurrentLicenseToken", () => group.CurrentLicenseToken.Value!, v => group.CurrentLicenseToken.Update(v!)), values); return;
          case "AccountID": propertyVisitor.VisitGuidProperty(currentGroup, group, LensPropGuid<LicenseBasicRoot>.Create(group, "AccountID", () => group.AccountID.Value, v => group.AccountID.Update(v)), values); return;
          // A fresh lens is built on each call, matching the one VisitProperties builds for the
          // same property.
          case "LicenseStatus": propertyVisitor.VisitShapeProperty(currentGroup, group, LensPropShape<LicenseBasicRoot, LicenseStatus>.Create(group, "LicenseStatus", () => group.LicenseStatus.Value!, v => group.LicenseStatus.Update(v!), () => LicenseStatus.CreateBlankSlate()), values); return;
          case "ProblemReachingLicenseServer": propertyVisitor.VisitBoolProperty(currentGroup, group, LensPropBool<LicenseBasicRoot>.Create(group, "ProblemReachingLicenseServer", () => group.ProblemReachingLicenseServer.Value, v => group.ProblemReachingLicenseServer.Update(v)), values); return;
          case "AllowRunningUntil": propertyVisitor.VisitDateTimeUTCProperty(currentGroup, group, LensPropDateTimeUTC<LicenseBasicRoot>.Create(group, "AllowRunningUntil", () => group.AllowRunningUntil.Value, v => group.AllowRunningUntil.Update(v)), values); return;
        }
      }
    }
  } // class LicenseBasicRootVisitorDispatcher
} // namespace
#pragma warning restore 612
#pragma warning restore 618
