using System;
using System.Collections.Generic;
using System.Linq;
using Obvilin.Client.LocalDatabase;

namespace Obvilin.Client.Repository
{ 
    /// <summary>
    /// Provides methods for persisting SMTP Exchange rule data into and loading from the ObvilinLocalDB database.
    /// </summary>
    public class SMTPExchangeRuleRepository
    {
        private readonly RepositoryFactory _repositoryFactory;

        public SMTPExchangeRuleRepository(RepositoryFactory repositoryFactory)
        {
            if (repositoryFactory == null) throw new ArgumentNullException("repositoryFactory");

            _repositoryFactory = repositoryFactory;
        }

        public SMTPExchangeRule[] GetAllRules()
        {
            using (var ctx = _repositoryFactory())
            {
                // Connectors must be loaded before the context is disposed, otherwise they cannot
                // be read from the returned rules.
                return ctx.SMTPExchangeRules
                    .Include("SMTPExchangeConnectors") // eager loading
                    .ToArray();
            }
        }
        public bool HasRuleWithName(string nameInput)
        {
            using (var ctx = _repositoryFactory())
            {
                // Exact comparison of the stored name; whether case matters depends on the
                // database collation.
                return ctx.SMTPExchangeRules.Any(x => x.RuleName == nameInput);
            }
        }
        public int GetCurrentMaxPriority()
        {
            using (var ctx = _repositoryFactory())
            {
                // Max throws if the collection is empty
                if (!ctx.SMTPExchangeRules.Any())
                { 
                    // With no rules the next priority is 1, which keeps priorities starting at 1
                    // without gaps.
                    return 0;
                }

                int maxPriority = ctx.SMTPExchangeRules.Max(x => x.Priority);
                return maxPriority;
            }
        }

        /// <param name="update">Delegate that does the fields updates.</param>
        /// <returns>The id of the created rule</returns>
        public Guid CreateRule(Action<SMTPExchangeRule, List<SMTPExchangeConnector>> update)
        {
            Guid newSMTPEId = Guid.NewGuid();

            // The id is assigned here rather than by the database so it can be returned without
            // reading it back.
            SMTPExchangeRule newSMTPE = new SMTPExchangeRule()
            {
                SMTPExchangeRuleID = newSMTPEId,
            };

            // New SMTPE does not contain any connectors, so no need to pass List for those
            update(newSMTPE, null);

            // Persist the new row and dependents
            using (var ctx = _repositoryFactory())
            {
                ctx.SMTPExchangeRules.Add(newSMTPE);
                ctx.SaveChanges();
            }

            return newSMTPEId;
        }
        /// <param name="id">The id of the rule to edit.</param>
        /// <param name="update">Delagate that does the field updates.</param>
        public void EditRule(Guid id, Action<SMTPExchangeRule, List<SMTPExchangeConnector>> update)
        {
            using (var ctx = _repositoryFactory())
            {
                // Throws if no rule has this id, unlike the swap and remove methods, which return
                // quietly.
                SMTPExchangeRule rule = ctx.SMTPExchangeRules
                    .First(smtpe => smtpe.SMTPExchangeRuleID == id);

                // The delegate fills this list with connectors to delete; they must belong to this
                // context for Remove to succeed.
                List<SMTPExchangeConnector> connectors = new List<SMTPExchangeConnector>();

                // Update the instance of the row. This change is tracked. => saved by SaveChanges()
                update(rule, connectors);

                // If a SMTPExchangeConnector was disabled in the editing view, remove it
                foreach (SMTPExchangeConnector conn in connectors)
                {
                    ctx.SMTPExchangeConnectors.Remove(conn);
                }

                // The field changes and the connector deletions are saved together.
                ctx.SaveChanges();
            }
        }
        public void OrderingSwapPlaces(Guid fromID, Guid toID)
        {
            using (var ctx = _repositoryFactory())
            {
                // Return the rule objects from which we wish to swap the priorities
                var from = ctx.SMTPExchangeRules.FirstOrDefault(x => x.SMTPExchangeRuleID == fromID);
                var to = ctx.SMTPExchangeRules.FirstOrDefault(x => x.SMTPExchangeRuleID == toID);

                // Guard clause, no need to update nor risk error
                if (from == null || to == null)
                    return;

                // Both priorities are read before either is written, so the swap does not
                // overwrite one with the other.
                int fromPriority = from.Priority;
                int toPriority = to.Priority;
                from.Priority = toPriority;
                to.Priority = fromPriority;

                ctx.SaveChanges();
            }
        }
        public void RemoveRule(Guid id)
        {
            using (var ctx = _repositoryFactory())
            {
                // Return the rule row to be deleted
                var rule = ctx.SMTPExchangeRules.FirstOrDefault(x => x.SMTPExchangeRuleID == id);

                // Guard clause against error
                if (rule == null)
                    return;

                // Copied to an array because removing connectors changes the navigation collection
                // during enumeration.
                SMTPExchangeConnector[] conns = rule.SMTPExchangeConnectors.ToArray();
                foreach (SMTPExchangeConnector conn in conns)
                {
                    ctx.SMTPExchangeConnectors.Remove(conn); 
                }

                // Deduce 1 from all rows' priority that have a higher priority than the row to be deleted
                // so that there's no gaps in priorities
                IEnumerable<SMTPExchangeRule> rows = ctx.SMTPExchangeRules.Where(x => x.Priority > rule.Priority);
                // Enumerating runs the query, so rows are loaded and changed in this context; the
                // shift and the delete are saved together below. Example: deleting priority 2 of
                // 1..4 turns 3 and 4 into 2 and 3.
                foreach (var row in rows)
                {
                    row.Priority--;
                }

                // remove the rule row
                ctx.SMTPExchangeRules.Remove(rule);
                
                ctx.SaveChanges();
            }
        }
    }
}
