/*
 * Stores and maintains a list of SQL logon rules ordered by an integer Priority. Each method calls
 * the factory for a fresh context, does its work, saves when it changed something, and disposes
 * the context, so no state is shared between calls. Creating and editing hand the entity to a
 * caller-supplied callback, while swapping and removal adjust Priority values directly.
 */
using System;
using System.Linq;
using Obvilin.Client.LocalDatabase;

namespace Obvilin.Client.Repository
{
    public class SQLLogonRuleRepository
    {
        /// <summary>
        /// Called like a delegate to get a disposable context; every method calls it once per
        /// operation.
        /// </summary>
        private readonly RepositoryFactory _repositoryFactory;
        public SQLLogonRuleRepository(RepositoryFactory repositoryFactory)
        {
            if (repositoryFactory == null) throw new ArgumentNullException(@"repositoryFactory");
            _repositoryFactory = repositoryFactory;
        }
        public SQLLogonRule[] GetAllRules()
        {
            using (var ctx = _repositoryFactory())
            {
                return ctx.SQLLogonRules.ToArray();
            }
        }
        public bool HasRuleWithName(string nameInput)
        {
            using (var ctx = _repositoryFactory())
            {
                return ctx.SQLLogonRules.Any(rule => rule.RuleName == nameInput);
            }
        }
        public int GetCurrentMaxPriority()
        {
            using (var ctx = _repositoryFactory())
            {
                // Checking Any first means an empty table gives 0 rather than Max failing on no
                // rows.
                return ctx.SQLLogonRules.Any() ? ctx.SQLLogonRules.Max(rule => rule.Priority) : 0;
            }
        }
        public Guid CreateRule(Action<SQLLogonRule> update)
        {
            var newId = Guid.NewGuid();
            var newRule = new SQLLogonRule
            {
                SQLLogonRuleID = newId
            };
            // The callback runs before any context exists and must set Priority itself, for
            // example to GetCurrentMaxPriority() + 1.
            update(newRule);
            using (var ctx = _repositoryFactory())
            {
                ctx.SQLLogonRules.Add(newRule);
                ctx.SaveChanges();
            }
            return newId;
        }
        public void EditRule(Guid id, Action<SQLLogonRule> update)
        {
            using (var ctx = _repositoryFactory())
            {
                // Uses First, so an unknown id throws instead of being ignored.
                var model = ctx.SQLLogonRules.First(rule => rule.SQLLogonRuleID == id);
                update(model);
                ctx.SaveChanges();
            }
        }
        public void OrderingSwapPlaces(Guid fromID, Guid toID)
        {
            using (var ctx = _repositoryFactory())
            {
                var fromRule = ctx.SQLLogonRules.FirstOrDefault(rule => rule.SQLLogonRuleID == fromID);
                var toRule = ctx.SQLLogonRules.FirstOrDefault(rule => rule.SQLLogonRuleID == toID);
                // If either id is missing, nothing is changed or saved.
                if (fromRule == null || toRule == null) return;
                int fromPriority = fromRule.Priority;
                int toPriority = toRule.Priority;
                fromRule.Priority = toPriority;
                toRule.Priority = fromPriority;
                ctx.SaveChanges();
            }
        }
        public void RemoveRule(Guid id)
        {
            using (var ctx = _repositoryFactory())
            {
                var rule = ctx.SQLLogonRules.FirstOrDefault(rule_ => rule_.SQLLogonRuleID == id);
                if (rule == null) return;
                // Closes the gap left by the removed rule: priorities 1, 2, 3 with 2 removed
                // become 1, 2.
                var rulesWithLargerPriority = ctx.SQLLogonRules.Where(rule_ => rule_.Priority > rule.Priority);
                foreach (var lp in rulesWithLargerPriority) lp.Priority -= 1;
                ctx.SQLLogonRules.Remove(rule);
                ctx.SaveChanges();
            }
        }
    }
}
