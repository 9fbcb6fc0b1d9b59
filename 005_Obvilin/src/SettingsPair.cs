/*
 * Sorts entries by kind into bool, string, long and EntryValue2 maps keyed by id, then builds two
 * BlipMetricCollection views over the same maps, one with the last argument true and one with
 * false.
 */
using System;
using System.Collections.Generic;

public sealed class SettingsPair
{
	public SettingsPair(IReadOnlyList<IBaseQueryable> entries)
	{
		var bools = new Dictionary<EntryKey, bool>();
		var strings = new Dictionary<EntryKey, string>();
		var longs = new Dictionary<EntryKey, long>();
		var states = new Dictionary<EntryKey, EntryValue2>();
		foreach (var entry in entries)
		{
			// An entry matching several interfaces goes to the first matching case; a later entry
			// with the same id overwrites an earlier one.
			switch (entry)
			{
				case IAccountStateProvider stBool:
					bools[stBool.GetId()] = stBool.GetAccountState().GetValue();
					break;
				case IStringProp stString:
					strings[stString.GetId()] = stString.GetAccountState().GetValue();
					break;
				case ILongProp stLong:
					longs[stLong.GetId()] = stLong.GetAccountState().GetValue();
					break;
				case IDeferred<bool> dynBool:
					bools[dynBool.GetId()] = dynBool.GetState();
					break;
				case IDeferred<string> dynString:
					strings[dynString.GetId()] = dynString.GetState();
					break;
				case IDeferred<long> dynLong:
					longs[dynLong.GetId()] = dynLong.GetState();
					break;
				case IEnumMarker dynStruct:
					states[dynStruct.GetId()] = dynStruct.GetEntry();
					break;
				default:
					// Any other entry kind stops construction with this exception.
					throw new ArgumentOutOfRangeException(nameof(entry), "Unknown " + entry.GetType());
			}
		}
		// Both views receive the same dictionary instances.
		_initClient = new BlipMetricCollection(bools, strings, longs, states, true);
		_initServer = new BlipMetricCollection(bools, strings, longs, states, false);
	}

	/// <summary>
	/// GetLenientView returns the instance built with false, GetStrictView the one built with true.
	/// </summary>
	public BlipMetricCollection GetLenientView() => _initServer;

	public BlipMetricCollection GetStrictView() => _initClient;

	private readonly BlipMetricCollection _initServer;

	private readonly BlipMetricCollection _initClient;
}
