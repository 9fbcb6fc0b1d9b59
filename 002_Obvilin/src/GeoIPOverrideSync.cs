/*
 * Keeps a shared current-value holder filled with GeoIP override entries from a repository. Each
 * push on a subject rereads all entries, maps them to radar models and replaces the whole array at
 * once; matching service events push that subject.
 */
using System;
using System.Linq;
using System.Text;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;

using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.WPF.RadarModels;

internal sealed class GeoIPOverrideSync
{
	public GeoIPOverrideSync(RepositoryFactory repositoryFactory, MutableCurrentValue<RGeoIPOverrideEntryModel[]> mutableList, IServiceEventSubscriber serviceEventNotification)
	{
		#region Init members

		var geoIPOverrideRepository = new GeoIPOverrideRepository(repositoryFactory);

		var subject = new Subject<Boolean>();

		#endregion

		subject.Subscribe(_ =>
			{
				mutableList.Value = geoIPOverrideRepository.GetGeoIPOverrideEntries().Select(entryInfo =>
					new RGeoIPOverrideEntryModel(
						entryInfo.IPRange,
						entryInfo.CountryCode,
						entryInfo.Description,
						entryInfo.ID)
				).ToArray();
			});

		serviceEventNotification.AddListener(_ =>
			{
				subject.OnNext(true);
			}, StringResolver.GetString(2036243368), new string[] { StringResolver.GetString(2036259095) });


		// Initial load; without it the list keeps its prior value until the first service event
		// arrives.
		subject.OnNext(true);
	}
}
