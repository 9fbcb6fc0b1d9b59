using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;

sealed partial class SettingsDocument
{
    private readonly ILookup<String, IXmlRepositoryEntry> entriesByDescription;

    public SettingsDocument(IEnumerable<IXmlRepositoryEntry> a)
    {
        // Entries are keyed by description, which ApplySettings matches against element local
        // names. Several entries with one description all receive the same element.
        entriesByDescription = a.ToLookup(bf => bf.GetDescription());
    }

    public sealed class SyncResult
    {
        private readonly SyncOutcome overrideOutcome;
        private readonly SyncOutcome defaultOutcome;
        private readonly Guid? accountId;

        public SyncResult(Guid? id, SyncOutcome overrideResult, SyncOutcome defaultResult)
        {
            overrideOutcome = overrideResult;
            defaultOutcome = defaultResult;
            accountId = id;
        }

        public SyncOutcome GetOverrideOutcome()
        {
            return overrideOutcome;
        }

        public SyncOutcome GetDefaultOutcome()
        {
            return defaultOutcome;
        }

        public Guid? GetAccountId()
        {
            return accountId;
        }
    }

    public static SettingsDocument.SyncResult SynchronizeSettings(RepositoryFactory factory)
    {
        SettingsDocument document;
        Guid? accountId;
        SyncOutcome defaultOutcome;
        SyncOutcome overrideOutcome;
        TripleRecord<String, SyncFlavor, Action<SyncOutcome>>[] entries;
        String fileName;
        SyncFlavor flavor;
        Action<SyncOutcome> finisher;
        SyncOutcome outcome;
        String path;
        XElement root;
        String hash;
        Obvilin.Client.Core.Settings settings;
        bool isOverride;
        String latest;
        bool changed;

        document = new SettingsDocument(
            new IXmlRepositoryEntry[]
            {
              new RuleSyncService(null),
              new BlacklistXmlSerializer(),
              new WhitelistXmlSection(),
              new SettingsSerializer(
                  SettingsSerializer.GetGroupDescriptions()
                  .Select(bi => bi.Item1)
              )
            }
            );

        defaultOutcome = SyncOutcome.NotLoaded;
        overrideOutcome = SyncOutcome.NotLoaded;
        accountId = null;
        // The override file is tried before the defaults. The loop stops at the first file that is
        // applied, so DefaultSettings.xml is not read in a run where the override was applied.
        entries = new[] 
        {
            new TripleRecord<String, SyncFlavor, Action<SyncOutcome>>("SettingsOverride.xml", SyncFlavor.Override, result => overrideOutcome = result),
            new TripleRecord<String, SyncFlavor, Action<SyncOutcome>>("DefaultSettings.xml", SyncFlavor.DefaultSettings, result => defaultOutcome = result)
        };

        foreach (var entry in entries)
        {
            if (entry == null)
            {
                continue;
            }

            fileName = entry.fileName;
            flavor = entry.flavor;
            finisher = entry.finisher;

            outcome = SyncOutcome.NotLoaded;
            path = EnvironmentInfo.ResolveAssemblyPath(fileName);
            wLog2.Log(String.Format(
                "cx.LoadSettings({0}) looking for {1}",
                flavor,
                path), 0);
            root = null;

            // A missing or unparsable file leaves the outcome NotLoaded, and the loop moves on to
            // the next file. Parse errors are swallowed without logging.
            if (File.Exists(path))
            {
                wLog2.Log(String.Format("Loading XML..."), 0);
                try
                {
                    root = XElement.Load(path);
                    wLog2.Log(String.Format("Loaded"), 0);
                    outcome = SyncOutcome.Loaded;
                }
                catch { }
            }
            else
            {
                wLog2.Log(String.Format("No settings file found."), 0);
            }

            if (root != null)
            {
                // Each file that loads overwrites accountId, with null when the file lacks a
                // parsable attribute.
                accountId = document.ReadAccountId(root);
                wLog2.Log(String.Format("D (Guid?) parameter .HasValue: {0}", accountId.HasValue), 0);

                // XElement.Load drops insignificant whitespace, so re-indenting the file does not
                // change this hash. Any content or XML comment change does.
                hash = Obvilin.ClientCommon.Core.MD.GetMD5Hash(root.ToString(SaveOptions.DisableFormatting));
                wLog2.Log(String.Format("MD5={0}", hash), 0);

                settings = new Obvilin.Client.Core.Settings(factory);
                isOverride = flavor == SyncFlavor.Override;
                latest = settings.LatestSynchronizedSettingsFile;
                changed = latest != hash;
                if (isOverride)
                {
                    wLog2.Log(String.Format(
                        "Satisfying {0} nullified the evaluation of LatestSynchronizedSettingsFile again",
                        flavor
                        ), 0);
                }
                else
                {
                    wLog2.Log(String.Format(
                        "LatestSynchronizedSettingsFile=\"{0}\", correctness of file version: {1}",
                        (String.IsNullOrWhiteSpace(latest) ? "null or empty" : latest),
                        changed
                        ), 0);
                }

                // The override is applied every time it loads, whatever its hash. Defaults are
                // applied only when their hash differs from the stored one. The override's hash is
                // stored too, so once the override is removed, defaults with different content are
                // applied on the next run.
                if (isOverride || changed)
                {
                    document.ApplySettings(root, factory);

                    settings = new Obvilin.Client.Core.Settings(factory);
                    settings.LatestSynchronizedSettingsFile = hash;
                    outcome = SyncOutcome.Applied;

                    wLog2.Log("Updated LatestSynchronizedSettingsFile", 0);
                }
                else
                {
                    wLog2.Log("NOT Updating LatestSynchronizedSettingsFile", 0);
                }
            }

            finisher(outcome);

            if (outcome == SyncOutcome.Applied)
            {
                break;
            }
        }

        return new SettingsDocument.SyncResult(accountId, defaultOutcome, overrideOutcome);
    }

    public Guid? ReadAccountId(XElement a)
    {
        XAttribute attribute;

        attribute = a.Attribute("Qhel6HKe7y8aWEcg7AeP");
        if (null == attribute) { return null; }

        Guid id;
        if (Guid.TryParse(attribute.Value, out id))
        {
            return id;
        }

        return null;
    }

    /// <summary>
    /// Child elements are applied in document order. Names with no matching entry are skipped,
    /// because the lookup yields an empty sequence for an unknown key.
    /// </summary>
    public Guid? ApplySettings(XElement a, RepositoryFactory b)
    {
        foreach (XElement element in a.Elements())
        {
            String name = element.Name.LocalName;

            foreach (IXmlRepositoryEntry entry in entriesByDescription[name])
            {
                entry.LoadFromXml(element, b);
            }
        }

        XAttribute attribute;

        attribute = a.Attribute("Qhel6HKe7y8aWEcg7AeP");
        if (null == attribute) { return null; }

        Guid id;
        if (Guid.TryParse(attribute.Value, out id))
        {
            return id;
        }

        return null;
    }

    public XElement BuildSettingsXml(RepositoryFactory a, Guid? b)
    {
        XElement root;

        root = new XElement(
          "Obvilinlt",
          new XAttribute(
            "Qn3dT9sfTBUQcSBeYbOK",
            "http://schemas.obvilin.com/2006/10/settings.xml")
          );

        // Ordering by description keeps the element order stable between saves, whatever order the
        // entries were passed in.
        foreach (var entry in entriesByDescription.SelectMany(g => g).OrderBy(k => k.GetDescription()))
        {
            XElement element = entry.SaveToXml(a);
            root.Add(element);
        }

        // The account attribute is written only when b has a value.
        if (b != null)
        {
            root.Add(
              new XAttribute("Qhel6HKe7y8aWEcg7AeP", b)
              );
        }

        return root;
    }

    private enum SyncFlavor
    {
        DefaultSettings = 0,
        Override = 1
    }
}
