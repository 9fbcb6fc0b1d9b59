/*
 * Collects log lines from producers in a bounded channel and has one reader loop fold them into an
 * immutable newest-first list of at most 1000 lines, which is published through ListItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Obvilin.Service.Shared;

namespace Obvilin.Console.Common.Connections
{
	public class ChannelLogReader
	{
		/// <summary>
		/// When the 1024 slots are full, TryWrite returns false and the line is dropped rather than
		/// waited on.
		/// </summary>
		private readonly Channel<string> _logLinesChannel = Channel.CreateBounded<string>(1024);
		private readonly BehaviorSubject<ImmutableList<string>> _listItemsSubject = new BehaviorSubject<ImmutableList<string>>(ImmutableList<string>.Empty);

		public IObservable<ImmutableList<string>> ListItems => _listItemsSubject.AsObservable();


		public bool TryWrite( string str )
		{
			return _logLinesChannel.Writer.TryWrite(str);
		}

		public async Task ReadLogs()
		{
			var reader = _logLinesChannel.Reader;

			while (await reader.WaitToReadAsync())
			{
				var list = new List<string>(10);

				while (reader.TryRead(out var str))
				{
					list.Add(str);
				}

				var newValue = _listItemsSubject.Value;


				// Inserting each line at index 0 reverses the batch. Reading a, b then c from the
				// channel gives c, b, a followed by the older lines.
				foreach (var str in list)
				{
					newValue = newValue.Insert(0, str);
				}

				// For example, 1003 lines run the loop three times, each time removing index 1000,
				// so the oldest three are dropped.
				if (newValue.Count > 1000)
				{
					var toRemoveCount = newValue.Count - 1000;
					for (var i = 0; i < toRemoveCount; i++)
					{
						newValue = newValue.RemoveAt(1000);
					}
				}

				_listItemsSubject.OnNext(newValue);
			}
		}
	}
}
