#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DynamicData;
using DynamicData.Kernel;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.Service.Shared;

/// <summary>
/// Holds detector observation-list definitions and IP lists, and answers lookups against the latest
/// snapshots.
/// </summary>
public sealed class ObservationRegistry : IObservationService
{
  private SettingsConfigurationRoot settings;
  private TextRoot texts;
  private StatusRoot status;
  private readonly ConnectionHub connectionHub;
  private readonly MutableCurrentValue<IReadOnlyDictionary<string, DetectorTypeModel>> observationLists;
  private readonly MutableCurrentValue<ImmutableDictionary<Guid, IpListView>> ipLists;
  private readonly SourceCache<IpListView, Guid> iplistSourceCache;

  /// <summary>
  /// Starts with no lists; the observation lists follow the root's detector infos until the
  /// lifetime ends.
  /// </summary>
  public ObservationRegistry (Root root, ConnectionHub connectionHub, DetectorNameResolver resolver, Lifetime lifetime)
  {
    settings = root.Configuration.Settings;
    texts = root.Text;
    status = root.Status;
    this.connectionHub = connectionHub;
    observationLists = new MutableCurrentValue<IReadOnlyDictionary<string, DetectorTypeModel>> (new Dictionary<string, DetectorTypeModel>());
    ipLists = new MutableCurrentValue<ImmutableDictionary<Guid, IpListView>> (ImmutableDictionary<Guid, IpListView>.Empty);
    iplistSourceCache = new SourceCache<IpListView, Guid> (l => l.GetId());
    lifetime.DisposeAtEnd (settings.DetectorInfos.ObservableCache.Connect().ToCollection().Subscribe (detectors => UpdateObservationLists (detectors, resolver)));
  }

  public ContextObservationInfo? FindContextObservation (long id) =>
    status.ContinuousBlocks.ContextObservationInfo.ObservableCache.Lookup (id).ValueOrDefault();

  public DetectorTypeModel? FindItem (string identifier) => observationLists.Value.GetValueOrDefault (identifier);

  /// <summary>
  /// Returns the list only when its type matches; an ID of the wrong type yields null rather than
  /// the other list.
  /// </summary>
  public IpListView? FindIPList (Guid id, IPListType type)
  {
    var iplist = iplistSourceCache.Lookup (id).ValueOrDefault();

    if (iplist != null && iplist.GetListType() == type)
      return iplist;

    return null;
  }

  /// <summary>
  /// The refresh action is handed to the connection hub, so it runs on that hub's notifications
  /// rather than on list changes here.
  /// </summary>
  public void Subscribe (Action refreshAction)
  {
    connectionHub.AddListener (refreshAction);
  }

  public ICurrentValue<IReadOnlyDictionary<string, DetectorTypeModel>> ObserveObservationLists() => observationLists.CurrentValue;

  private void UpdateObservationLists (IReadOnlyCollection<DetectorInfo> detectors, DetectorNameResolver resolver)
  {
    // ToDictionary throws on a duplicate detector identifier, so the whole update fails and the
    // previous lists stay in place.
    var lists = detectors.ToDictionary (d => d.Identifier, d => BuildObservationList (resolver, d));
    observationLists.Update (lists);
  }

  private static DetectorTypeModel BuildObservationList (DetectorNameResolver resolver, DetectorInfo detector)
  {
    var fields = new List<ExtraFieldModel>();

    // Fields are ordered by their resolved display name, falling back to the raw identifier when
    // no name resolves.
    var namedFields = detector.ExtraFields.Values
      .Select (f => (Field: f, Name: resolver.ResolveExtraFieldName (StringTable.Lookup (-274380560), detector.Identifier, f.Identifier) ?? f.Identifier))
      .OrderBy (t => t.Name);

    foreach (var (field, name) in namedFields)
    {
      // Fields whose type does not parse as ExtraFieldKind are dropped from the model.
      if (!Enum.TryParse<ExtraFieldKind> (field.ExtraFieldType, out var kind))
        continue;

      // An unparseable characteristic is kept as null rather than dropping the field.
      FieldCharacteristic? characteristic = null;

      if (Enum.TryParse<FieldCharacteristic> (field.FieldCharacteristic, out var parsedCharacteristic))
        characteristic = parsedCharacteristic;

      // A group identifier that names no group on this detector leaves the field without group
      // data.
      if (field.EnumeratedValueGroupIdentifier != null && detector.EnumeratedValueGroups.TryGetValue (field.EnumeratedValueGroupIdentifier, out var group))
      {
        var groupModel = resolver.ResolveEnumeratedValueGroup (StringTable.Lookup (-274380560), detector.Identifier, group.Identifier);
        fields.Add (new ExtraFieldModel (name, field.Identifier, kind, characteristic, field.SuitableForObservationList.GetValueOrDefault(), group, groupModel));
      }
      else
        fields.Add (new ExtraFieldModel (name, field.Identifier, kind, characteristic, field.SuitableForObservationList.GetValueOrDefault(), null, null));
    }

    // Without a resolved name, the display name is a fixed prefix followed by the identifier.
    var displayName = resolver.ResolveDetectorName (StringTable.Lookup (-274380560), detector.Identifier) ?? StringTable.Lookup (-274379132) + detector.Identifier;
    return new DetectorTypeModel (displayName, detector.Identifier, fields);
  }
}
