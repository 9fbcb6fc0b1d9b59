/*
 * Describes a tree of data groups through IHasGroupPath. BasicRoot is the top node and holds seven
 * child groups. EnvironmentBasicRoot and ApplicationBasicRoot are leaf groups that expose their
 * values as current-value properties. Each group reports its child names, its property names, its
 * child groups and its related shape types. Each group can also make a fresh empty copy of itself
 * and gives a static visitor dispatcher from a companion class.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Subjects;
using MessagePack;

using Obvilin.Core.Data;
using Obvilin.BlipData.Common;
using ProtoTypes = Obvilin.BlipData.ProtoTypes;

using Obvilin.BlipData.ObvilinService.Client.Translation;

using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client
{
/// <summary>
/// A pure container: it has no properties of its own, and every value lives in the seven child
/// groups below it.
/// </summary>
public class BasicRoot : IHasGroupPath
{
    public EnvironmentBasicRoot Environment { get; }
    public ApplicationBasicRoot Application { get; }
    public OperationsBasicRoot Operations { get; }
    public LicenseBasicRoot License { get; }
    public NodeIdentityBasicRoot NodeIdentity { get; }
    public NodeEnvironmentBasicRoot NodeEnvironment { get; }
    public NodeIdentityExtraInformationBasicRoot NodeIdentityExtraInformation { get; }
    
    GroupPath IHasGroupPath.GroupPath { get; }
    /// <summary>
    /// Names the seven children in the same order that EnumerateSubGroups yields the objects, so
    /// the name at each position matches the group at the same position.
    /// </summary>
    IEnumerable<string> IHasGroupPath.EnumerateSubItems() { yield return "Environment"; yield return "Application"; yield return "Operations"; yield return "License"; yield return "NodeIdentity"; yield return "NodeEnvironment"; yield return "NodeIdentityExtraInformation"; }
    IEnumerable<string> IHasGroupPath.EnumerateProperties() { return Array.Empty<string>(); }
    /// <summary>
    /// Yields the instances stored in the getter-only properties, so it reflects whatever those
    /// properties currently hold.
    /// </summary>
    IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups() { yield return Environment; yield return Application; yield return Operations; yield return License; yield return NodeIdentity; yield return NodeEnvironment; yield return NodeIdentityExtraInformation; }
    IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes() { return Array.Empty<Type>(); }
    /// <summary>
    /// Returns a new, empty instance of the same type without copying any state from this one.
    /// </summary>
    IHasGroupPath IHasGroupPath.CreateClean() { return new BasicRoot(); }
    /// <summary>
    /// Only this root reports false, while both child groups shown report true.
    /// </summary>
    bool IHasGroupPath.AllowedDuringSetup => false;
    
    /// <summary>
    /// Every instance returns the same static dispatcher from BasicRootVisitorDispatcher.
    /// </summary>
    public IBlipDataGroupVisitorDispatcher VisitorDispatcher => BasicRootVisitorDispatcher.VisitorDispatcher;
}
/// <summary>
/// A leaf group with seven string values and no child groups.
/// </summary>
public class EnvironmentBasicRoot : IHasGroupPath, IHasValueHolder
{
    public ICurrentValue<string> OSPlatform { get; }
    public ICurrentValue<string> OSVersion { get; }
    public ICurrentValue<string> OSArchitecture { get; }
    public ICurrentValue<string> OSDistributor { get; }
    public ICurrentValue<string> OSRelease { get; }
    public ICurrentValue<string> TZID { get; }
    public ICurrentValue<string> CurrentUTCOffset { get; }
    GroupPath IHasGroupPath.GroupPath { get; }
    IEnumerable<string> IHasGroupPath.EnumerateSubItems() { yield return "OSPlatform"; yield return "OSVersion"; yield return "OSArchitecture"; yield return "OSDistributor"; yield return "OSRelease"; yield return "TZID"; yield return "CurrentUTCOffset"; }
    /// <summary>
    /// Matches EnumerateSubItems name for name, because every item here is a property.
    /// </summary>
    IEnumerable<string> IHasGroupPath.EnumerateProperties() { yield return "OSPlatform"; yield return "OSVersion"; yield return "OSArchitecture"; yield return "OSDistributor"; yield return "OSRelease"; yield return "TZID"; yield return "CurrentUTCOffset"; }
    IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups() { return Array.Empty<IHasGroupPath>(); }
    IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes() { return Array.Empty<Type>(); }
    IHasGroupPath IHasGroupPath.CreateClean() { return new EnvironmentBasicRoot(); }
    bool IHasGroupPath.AllowedDuringSetup => true;
    
    /// <summary>
    /// Implemented explicitly, so callers reach it only through IHasValueHolder.
    /// </summary>
    IValueHolder IHasValueHolder.ValueHolder { get; }
    
    public IBlipDataGroupVisitorDispatcher VisitorDispatcher => EnvironmentBasicRootVisitorDispatcher.VisitorDispatcher;
}
public class ApplicationBasicRoot : IHasGroupPath, IHasValueHolder
{
    public ICurrentValue<string> Version { get; }
    public ICurrentValue<string> Architecture { get; }
    public ICurrentValue<string> ApplicationID { get; }
    /// <summary>
    /// A collection of InitializationError items keyed by string, listed as both an item and a
    /// property.
    /// </summary>
    public BlipClientKeyedCollection<InitializationError, string> InitializationErrors { get; }
    GroupPath IHasGroupPath.GroupPath { get; }
    IEnumerable<string> IHasGroupPath.EnumerateSubItems() { yield return "Version"; yield return "Architecture"; yield return "ApplicationID"; yield return "InitializationErrors"; }
    IEnumerable<string> IHasGroupPath.EnumerateProperties() { yield return "Version"; yield return "Architecture"; yield return "ApplicationID"; yield return "InitializationErrors"; }
    IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups() { return Array.Empty<IHasGroupPath>(); }
    /// <summary>
    /// Declares InitializationError as related because the InitializationErrors collection stores
    /// that type.
    /// </summary>
    IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes() { yield return typeof(InitializationError); }
    IHasGroupPath IHasGroupPath.CreateClean() { return new ApplicationBasicRoot(); }
    /// <summary>
    /// Matches EnvironmentBasicRoot, so both leaf groups are allowed during setup while the root is
    /// not.
    /// </summary>
    bool IHasGroupPath.AllowedDuringSetup => true;
    
    IValueHolder IHasValueHolder.ValueHolder { get; }
    
    public IBlipDataGroupVisitorDispatcher VisitorDispatcher => ApplicationBasicRootVisitorDispatcher.VisitorDispatcher;
}
}
