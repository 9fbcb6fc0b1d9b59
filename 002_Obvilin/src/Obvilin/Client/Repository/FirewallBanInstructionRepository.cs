using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Obvilin.Client.LocalDatabase;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;

namespace Obvilin.Client.Repository
{
    /// <summary>
    /// Stores the firewall's ban instructions as compact continuous blocks. Each generation of
    /// instructions is compared with the open blocks (not continued, not ended): a range banned
    /// the same way again keeps its block, a range banned differently gets a new block in the same
    /// lineage that continues the old one, a new range starts a lineage, and a range no longer
    /// banned has its block ended. The open blocks are the latest generation.
    /// </summary>
    public class FirewallBanInstructionRepository
    {
        private readonly RepositoryFactory _repositoryFactory;

        public FirewallBanInstructionRepository(RepositoryFactory repositoryFactory)
        {
            if (repositoryFactory == null) throw new ArgumentNullException(nameof(repositoryFactory));
            _repositoryFactory = repositoryFactory;
        }

        public void InsertCompactGenerationOfInstructions(BanInstruction[] instructions)
        {
            DateTime now = DateTime.UtcNow;
            using (var db = _repositoryFactory())
            {
                var open = OpenBlocks(db).ToList();
                foreach (var instruction in instructions)
                {
                    string begin = IPInterning.ToString(instruction.IPRange.FirstAddress);
                    string end = IPInterning.ToString(instruction.IPRange.LastAddress);
                    string conditionsXML = ConditionsToXML(instruction.GetConditions());
                    var existing = open.FirstOrDefault(b => b.IPAddressBegin == begin && b.IPAddressEnd == end);
                    if (existing != null)
                    {
                        open.Remove(existing);
                        if (existing.BlockEndTimestamp == instruction.GetEndDateUTC() && existing.IsReportable == instruction.IsReportable()
                            && existing.IsBlacklist == instruction.IsFromBlacklist() && existing.CurrentConditionsXML == conditionsXML)
                            continue;
                    }
                    var block = new CompactContinuousBlock
                    {
                        CompactContinuousBlockID = Guid.NewGuid(),
                        IPAddressBegin = begin,
                        IPAddressEnd = end,
                        BlockLineage = existing != null ? existing.BlockLineage : Guid.NewGuid(),
                        LineageCreatedTimestamp = existing != null ? existing.LineageCreatedTimestamp : now,
                        InstanceCreatedTimestamp = now,
                        UpdatedTimestamp = now,
                        BlockEndTimestamp = instruction.GetEndDateUTC(),
                        IsReportable = instruction.IsReportable(),
                        IsBlacklist = instruction.IsFromBlacklist(),
                        CurrentConditionsXML = conditionsXML
                    };
                    db.CompactContinuousBlocks.Add(block);
                    if (existing != null)
                    {
                        existing.ContinuedByCompactContinuousBlockID = block.CompactContinuousBlockID;
                        existing.UpdatedTimestamp = now;
                    }
                }
                // What is left open was not in this generation: those bans have ended.
                foreach (var ended in open)
                {
                    ended.EndedTimestamp = now;
                    ended.UpdatedTimestamp = now;
                }
                db.SaveChanges();
            }
        }

        public BanInstruction[] GetLatestGenerationOfInstructions()
        {
            return GetLatestGenerationOfInstructionsNewWithLastUpdate().Select(t => t.Item1).ToArray();
        }

        /// <summary>
        /// Each instruction with the time its block was last changed.
        /// </summary>
        public Tuple<BanInstruction, DateTime>[] GetLatestGenerationOfInstructionsNewWithLastUpdate()
        {
            using (var db = _repositoryFactory())
            {
                return OpenBlocks(db).ToArray().Select(b => Tuple.Create(ToBanInstruction(b), b.UpdatedTimestamp)).ToArray();
            }
        }

        /// <summary>
        /// The single addresses of the latest generation that may be reported.
        /// </summary>
        public IPAddress[] GetReportableAddresses()
        {
            using (var db = _repositoryFactory())
            {
                return OpenBlocks(db).Where(b => b.IsReportable && b.IPAddressBegin == b.IPAddressEnd)
                    .Select(b => b.IPAddressBegin).ToArray()
                    .Select(IPInterning.TryParse).Where(a => a != null).Distinct().ToArray();
            }
        }

        /// <summary>
        /// The latest-generation instruction for exactly this range, or null.
        /// </summary>
        public BanInstruction IsExactlyCurrentlyBlocked(IPRange range)
        {
            string begin = IPInterning.ToString(range.FirstAddress);
            string end = IPInterning.ToString(range.LastAddress);
            using (var db = _repositoryFactory())
            {
                var block = OpenBlocks(db).FirstOrDefault(b => b.IPAddressBegin == begin && b.IPAddressEnd == end);
                return block == null ? null : ToBanInstruction(block);
            }
        }

        private static IQueryable<CompactContinuousBlock> OpenBlocks(ObvilinLocalDBContext db)
        {
            return db.CompactContinuousBlocks.Where(b => b.ContinuedByCompactContinuousBlockID == null && b.EndedTimestamp == null);
        }

        private static BanInstruction ToBanInstruction(CompactContinuousBlock block)
        {
            var range = new IPRange(IPInterning.TryParse(block.IPAddressBegin), IPInterning.TryParse(block.IPAddressEnd));
            return new BanInstruction(range, block.BlockEndTimestamp, block.IsReportable, block.IsBlacklist, ConditionsFromXML(block.CurrentConditionsXML));
        }

        /// <summary>
        /// A condition is kept as its provider, rule name and info; the observations behind it are
        /// not stored with the block.
        /// </summary>
        private static string ConditionsToXML(BlockCondition[] conditions)
        {
            return new XElement("Conditions", conditions.Select(c => new XElement("Condition",
                new XAttribute("Provider", c.ProviderName ?? string.Empty),
                new XAttribute("Rule", c.GetRuleName() ?? string.Empty),
                c.GetInfo().Select(i => new XElement("Info", new XAttribute("Key", i.Key), new XAttribute("Value", i.Value ?? string.Empty)))))).ToString(SaveOptions.DisableFormatting);
        }

        private static BlockCondition[] ConditionsFromXML(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return new BlockCondition[0];
            return XElement.Parse(xml).Elements("Condition").Select(c => new BlockCondition(
                (string)c.Attribute("Provider"),
                (string)c.Attribute("Rule"),
                c.Elements("Info").ToDictionary(i => (string)i.Attribute("Key"), i => (string)i.Attribute("Value")))).ToArray();
        }
    }
}
