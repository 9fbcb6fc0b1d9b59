/*
 * Holds the settings for one detector log query: date bounds, paging position, per-field filters
 * with "Not" negation flags, and activity counters by hour, weekday and day. Loaded rows live in a
 * private DataTable that GetCellData reads by index. Subscribers to OnDataLoaded are notified
 * through OnDataLoadedExec. AbortLoading sets a flag for loading to stop.
 */
using System;
using Obvilin.Client;
using Obvilin.Client.LocalDatabase;
using System.Collections.Generic;
using System.Data;

namespace Obvilin.Core {
	public class DetectorLogDataLoader {
		private DataTable _table;
		private IEnumerable<string> _columnNames;
		private bool _abort = false;
		private DateTime? _startDate = null;
		private DateTime? _endDate = null;
		/// <summary>
		/// Default row cap of 1000, exposed read-only through MaxRecords.
		/// </summary>
		private int _maxRecords = 1000;

		public DetectorLogDataLoader() {
		} // End Constructor

		#region Properties

		private static Random sharedRandom = new Random();
		private static object _syncLock = new object();

		public int MaxRecords { get { return _maxRecords; } }

		#endregion // Properties

		#region Events
		public event EventHandler<OnDataLoadedEventArgs> OnDataLoaded;
		#endregion // end events

		/// <summary>
		/// Never returns null: it yields an empty array until column names are set.
		/// </summary>
		public IEnumerable<string> ColumnNames { get { return _columnNames ?? new String[] { }; } }

		public DateTime MaxToShow { get; set; }

		public int PageNumber {get;set;}

		public DateTime? PagingEarlierThan { get; set; }
		public DateTime? PagingLaterThan { get; set; }

		public String filterDomain { get; set; }
		public String filterAccount { get; set; }
		public String filterIP { get; set; }
		public int[] filterLogonType { get; set; }
		public bool? filterSuccess { get; set; }
		public bool filterDomainNot { get; set; }
		public bool filterAccountNot { get; set; }
		public bool filterIPNot { get; set; }
		public Dictionary<int, int> hourlyActivity { get; set; }
		public Dictionary<DayOfWeek, int> weekdayActivity { get; set; }
		public Dictionary<int, int> dailyActivity { get; set; }
		public bool Reset { get; set; }
		public DateTime? DateMin { get; set; }
		public DateTime? DateMax { get; set; }

		#region Dataload
		/// <summary>
		/// Raises the event only when a handler is attached, so calling it with no subscribers does
		/// nothing.
		/// </summary>
		private void OnDataLoadedExec(OnDataLoadedEventArgs a) {
			if ( OnDataLoaded != null ) OnDataLoaded.Invoke(this, a);
		}

		/// <summary>
		/// The table must be loaded first. Indices go row first, then column, and an index out of
		/// range throws from the DataTable.
		/// </summary>
		public object GetCellData(int rowIndex, int columnIndex) {
			return _table.Rows[rowIndex][columnIndex];
		}


		/// <summary>
		/// Maps a logon type code to a localization key by adding it to "_logontype", e.g. 10 gives
		/// "_logontype10". Codes not listed, such as 1 or 6, return null.
		/// </summary>
		public static string GetLogonType(int rule) {
			string result = null;
			switch ( rule ) {
				case 11:
					result = "_logontype11";
					break;
				
				case 10:
					result = "_logontype10";
					break;

				case 8:
					result = "_logontype8";
					break;

				case 9:
					result = "_logontype9";
					break;

                case 2:
                    result = "_logontype2";
					break;

				case 7:
					result = "_logontype7";
					break;

                case 4:
                    result = "_logontype4";
                    break;

                case 5:
                    result = "_logontype5";
                    break;

                case 3:
                    result = "_logontype3";
                    break;
                
			}
			return result;
		}

        /// <summary>
        /// Only sets the flag and returns at once without waiting for any loading to stop.
        /// </summary>
        public void AbortLoading() {
            _abort = true;
        }
	}
	#endregion // Dataload keep this region last

}
