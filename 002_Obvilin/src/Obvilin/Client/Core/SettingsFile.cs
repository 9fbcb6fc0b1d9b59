/*
 * Finds the settings files placed next to the program, applies the first one that should be
 * adopted, and builds settings XML back from the same section handlers. AdoptStandardSettingsFiles
 * tries the override file and then the default file. For each one it loads the XML, reads the
 * license key, hashes a compact form of the content and checks that hash against the one stored by
 * the last adoption. ReadApply sends each top-level element to the handlers registered under that
 * element's local name. GetFullFile works in the other direction and gathers one section from each
 * handler.
 */
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Obvilin.ClientCommon.Core;

namespace Obvilin.Client.Core
{
	/// <summary>
	/// Class for managing doing loading/saving settingsfile xml.
	/// </summary>
	internal class SettingsFile
	{
		/// <summary>
		/// Reports the outcome for each of the two files and the license key read during adoption.
		/// </summary>
		public class SettingsFileAdoption
		{
			private readonly SettingsFile.SettingsFileProcessingResult _defaultSettingsFileResult;
			private readonly SettingsFile.SettingsFileProcessingResult _overrideFileResult;
			private readonly Guid? _foundLicenseKey;

			public SettingsFileProcessingResult DefaultSettingsFileResult
			{
				get
				{
					return _defaultSettingsFileResult;
				}
			}
			public SettingsFileProcessingResult OverrideFileResult
			{
				get
				{
					return _overrideFileResult;
				}
			}
			public Guid? FoundLicenseKey
			{
				get
				{
					return _foundLicenseKey;
				}
			}

			public SettingsFileAdoption(Guid? foundLicenseKey, SettingsFileProcessingResult defaultSettingsFileResult, SettingsFileProcessingResult overrideFileResult)
			{
				_defaultSettingsFileResult = defaultSettingsFileResult;
				_overrideFileResult = overrideFileResult;
				_foundLicenseKey = foundLicenseKey;
			}
		}

		private const bool supportOverrideFiles = true;

		private enum SettingsFileFlavor
		{
			DefaultSettings,
			Override,
		}

		public enum SettingsFileProcessingResult
		{
			/// <summary>
			/// Could not find it,
			/// or it was found but malformed and could not even be loaded/parsed.
			/// </summary>
			NotFoundOrInvalidContents,

			FoundButNotAdopted,

			Adopted,
		}

		/// <summary>
		/// Returns a status for both files. A file that is never reached keeps
		/// NotFoundOrInvalidContents.
		/// </summary>
		public static SettingsFileAdoption AdoptStandardSettingsFiles( RepositoryFactory dbFactory )
		{
			var instance = new SettingsFile( new ISettingsFileSectionHandler[]
			{
				new DetectorRulesSectionHandler( null ),
				new LocalBlacklistSectionHandler(),
				new LocalWhitelistSectionHandler(),
				new SettingsSectionHandler( SettingsSectionHandler.GroupingsWithSettings.Select(t=>t.Item1) ),
			} );

			// look for OverrideSettings.obvilinSettings first, then DefaultSettings.obvilinSettings, apply first file we find

			var foundLicenseKey = default(Guid?);

			var defaultSettingsResult = SettingsFileProcessingResult.NotFoundOrInvalidContents;
			var overrideResult = SettingsFileProcessingResult.NotFoundOrInvalidContents;

			// Array order sets priority, with the override file first. Each finisher closure
			// writes to one of the two local results above, which become the return value.
			var fileNames = new[]
			{
				Tuple.Create( "OverrideSettings.obvilinSettings", SettingsFileFlavor.Override, new Action<SettingsFileProcessingResult>(result => overrideResult = result ) ),
				Tuple.Create( "DefaultSettings.obvilinSettings", SettingsFileFlavor.DefaultSettings, new Action<SettingsFileProcessingResult>( result => defaultSettingsResult = result ) ),
			};

			foreach( var ordered in fileNames )
			{
				if( ordered == null )
					continue;

				var settingsFileName = ordered.Item1;
				var flavor = ordered.Item2;
				var finisher = ordered.Item3;

				// Reset for each file, so a file that is missing or cannot be parsed reports
				// NotFoundOrInvalidContents.
				var result = SettingsFileProcessingResult.NotFoundOrInvalidContents;

				var fullPathToSettingsFile = Utilities.GetFullPathToFileNextToProgram( settingsFileName );

				wLog2.Log( string.Format( "Looking for {0} file at {1}...", flavor, fullPathToSettingsFile ), wLogLevel.DEBUG );

				XElement settingsRoot = null;

				// load the xml from disk
				if( File.Exists( fullPathToSettingsFile ) )
				{
					wLog2.Log( string.Format( "- exists, attempting to load" ), wLogLevel.DEBUG );

					// A load failure is swallowed. settingsRoot then stays null and processing
					// moves on to the next file.
					try
					{
						settingsRoot = XElement.Load( fullPathToSettingsFile );

						wLog2.Log( string.Format( "- able to load" ), wLogLevel.DEBUG );

						result = SettingsFileProcessingResult.FoundButNotAdopted;
					}
					catch
					{ }
				}
				else
					wLog2.Log( string.Format( "- does not exist" ), wLogLevel.DEBUG );

				// did we load something?
				if( settingsRoot != null )
				{
					// initial license key
					foundLicenseKey = instance.ReadInitialLicenseKey( settingsRoot );
					// This is overwritten by each file that loads, so the key returned comes from
					// the last file loaded. If a file has no usable key, it resets the value to
					// null.
					wLog2.Log( string.Format( "- license key found? {0}", foundLicenseKey.HasValue ), wLogLevel.DEBUG );

					// hash the contents
					var md5 = Obvilin.ClientCommon.Core.MD.GetMD5Hash(settingsRoot.ToString( SaveOptions.DisableFormatting ));

					wLog2.Log( string.Format( "- md5 is {0}", md5 ), wLogLevel.DEBUG );

					// do we know this md5 already?
					var settings = new Settings( dbFactory );

					// always apply override files
					var isOverride = flavor == SettingsFileFlavor.Override;

					var previouslyAppliedMd5 = settings.LatestSynchronizedSettingsFile;
					// When no hash was stored before, the stored value differs from any computed
					// hash, so the default file is adopted.
					var hasDifferentMd5 = previouslyAppliedMd5 != md5;

					if( isOverride )
						wLog2.Log( string.Format( "- flavor is {0}, applying regardless", flavor ), wLogLevel.DEBUG );
					else
						wLog2.Log( string.Format( "- different from latest known md5 ({0})? {1}", ( string.IsNullOrWhiteSpace( previouslyAppliedMd5 ) ? "<none>" : previouslyAppliedMd5 ), hasDifferentMd5 ), wLogLevel.DEBUG );

					// An override file that loads is always adopted. A default file is adopted
					// only when its hash differs from the last one stored.
					if( isOverride || hasDifferentMd5 )
					{
						// handle the file's contents
						instance.ReadApply( settingsRoot, dbFactory );

						// remember the latest md5
						settings = new Settings( dbFactory );
						// The override's hash is stored as well. A later default file is therefore
						// compared against whichever file was adopted most recently.
						settings.LatestSynchronizedSettingsFile = md5;

						result = SettingsFileProcessingResult.Adopted;

						wLog2.Log( "- adopted!", wLogLevel.DEBUG );
					}
					else
					{
						wLog2.Log( "- not adopted", wLogLevel.DEBUG );
					}
				}

				finisher( result );

				// process the first settings file we find, throw away the lower priority ones
				if( result == SettingsFileProcessingResult.Adopted )
					break;
			}

			var adoption = new SettingsFileAdoption( foundLicenseKey, defaultSettingsResult, overrideResult );

			return adoption;
		}

		/// <summary>
		/// Returns null when the attribute is absent or its value does not parse as a Guid.
		/// </summary>
		public Guid? ReadInitialLicenseKey( XElement rootElement )
		{
			var licenseKeyAttribute = rootElement.Attribute( "initialLicenseKey" );
			if( licenseKeyAttribute == null )
				return null;

			Guid parsed;
			if( Guid.TryParse( licenseKeyAttribute.Value, out parsed ) )
				return parsed;

			return null;
		}

		public Guid? ReadApply( XElement rootElement, RepositoryFactory repositoryFactory )
		{
			foreach( var element in rootElement.Elements() )
			{
				var localName = element.Name.LocalName;
				// An ILookup indexer yields an empty sequence for an unknown key, so elements with
				// no matching handler are skipped. When several handlers share a name, each of
				// them runs.
				var handlers = _allHandlers[localName];

				foreach( var handler in handlers )
				{
					handler.ReadAndApply( element, repositoryFactory );
				}
			}

			// This repeats ReadInitialLicenseKey after the handlers have run.
			var licenseKeyAttribute = rootElement.Attribute( "initialLicenseKey" );
			if( licenseKeyAttribute == null )
				return null;

			Guid parsed;
			if( Guid.TryParse( licenseKeyAttribute.Value, out parsed ) )
				return parsed;

			return null;
		}

		public XElement GetFullFile( RepositoryFactory repositoryFactory, Guid? initialLicenseKey = null )
		{
			var el = new XElement( "settings", new XAttribute( "version", "1" ) );

			// Flattens the lookup and sorts it by section name, so sections come out in a stable
			// order whatever order the handlers were registered in.
			var orderedHandlers = from x in _allHandlers
								  from v in x
								  orderby v.StoreSectionName
								  select v;

			foreach( var handler in orderedHandlers )
			{
				var section = handler.SectionToSave( repositoryFactory );
				el.Add( section );
			}

			if( initialLicenseKey.HasValue )
			{
				// The nullable Guid is written using its string form. The attribute is left out
				// entirely when no key is given.
				el.Add( new XAttribute( "initialLicenseKey", initialLicenseKey ) );
			}

			return el;
		}

		private readonly ILookup<string, ISettingsFileSectionHandler> _allHandlers;

		public SettingsFile( System.Collections.Generic.IEnumerable<ISettingsFileSectionHandler> allHandlers )
		{
			// Sections are matched on StoreSectionName against element local names, so that name
			// must be the same when reading and when saving.
			_allHandlers = allHandlers.ToLookup( f => f.StoreSectionName );
		}
	}
}
