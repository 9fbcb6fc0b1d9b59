/*
 * Stores and edits Winlogon rules through Entity Framework. Every method opens its own context
 * from the factory and disposes it before returning, so each call is its own unit of work.
 * Priorities are kept as a sequence: new rules can be placed after GetCurrentMaxPriority, swaps
 * exchange two values, and removal closes the gap above the removed rule.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Obvilin.Client.LocalDatabase;

namespace Obvilin.Client.Repository
{
    public class WinlogonRuleRepository
    {
        /// <summary>
        /// Invoked once per operation to create a new database context.
        /// </summary>
        private readonly RepositoryFactory _repositoryFactory;

        public WinlogonRuleRepository(RepositoryFactory repositoryFactory)
        {
            if (repositoryFactory == null)
            {
                throw new ArgumentNullException(StringLocalizations.scfhParameterRepositoryFactory);
            }

            _repositoryFactory = repositoryFactory;
        }

        public WinlogonRule[] GetAllRules()
        {
            using (var dbContext = this._repositoryFactory())
            {
                // ToArray runs the query before the context is disposed, so the caller gets loaded
                // entities.
                return dbContext.WinlogonRules.ToArray();
            }
        }

        public bool HasRuleWithName(string nameInput)
        {
            using (var dbContext = this._repositoryFactory())
            {
                return dbContext.WinlogonRules.Any(r => r.RuleName == nameInput);
            }
        }

        public int GetCurrentMaxPriority()
        {
            using (var dbContext = this._repositoryFactory())
            {
                // An empty table gives 0, so the first rule can take priority 1.
                if (!dbContext.WinlogonRules.Any())
                {
                    return 0;
                }
                else
                {
                    return dbContext.WinlogonRules.Max(r => r.Priority);
                }
            }
        }

        public Guid CreateRule(Action<WinlogonRule> update)
        {
            // The id is assigned before the callback runs, so the callback can read it.
            var id = Guid.NewGuid();
            var winlogonRule = new WinlogonRule
            {
                WinlogonRuleID = id
            };
            update(winlogonRule);
            using (var dbContext = this._repositoryFactory())
            {
                dbContext.WinlogonRules.Add(winlogonRule);
                dbContext.SaveChanges();
            }
            return id;
        }

        public void EditRule(Guid id, Action<WinlogonRule> update)
        {
            using (var dbContext = this._repositoryFactory())
            {
                // First throws when no rule has this id, unlike the swap and remove methods, which
                // do nothing.
                WinlogonRule winlogonRule = dbContext.WinlogonRules.First(r => r.WinlogonRuleID == id);
                update(winlogonRule);
                dbContext.SaveChanges();
            }
        }

        public void OrderingSwapPlaces(Guid fromID, Guid toID)
        {
            using (var dbContext = this._repositoryFactory())
            {
                WinlogonRule winlogonRuleFrom = dbContext.WinlogonRules.FirstOrDefault(r => r.WinlogonRuleID == fromID);
                WinlogonRule winlogonRuleTo = dbContext.WinlogonRules.FirstOrDefault(r => r.WinlogonRuleID == toID);
                // If either id is missing, nothing changes.
                if (winlogonRuleFrom == null || winlogonRuleTo == null)
                {
                    return;
                }

                // Swaps the two priorities, so rules at 2 and 5 end at 5 and 2; passing the same
                // id twice leaves the priority unchanged.
                int priorityHelpVariable = winlogonRuleFrom.Priority;

                int oldValueOfWinlogonRuleTo = winlogonRuleTo.Priority;

                winlogonRuleFrom.Priority = oldValueOfWinlogonRuleTo;
                winlogonRuleTo.Priority = priorityHelpVariable;

                dbContext.SaveChanges();
            }
        }

        public void RemoveRule(Guid id)
        {
            using (var dbContext = this._repositoryFactory())
            {
                WinlogonRule rule = dbContext.WinlogonRules.FirstOrDefault(r => r.WinlogonRuleID == id);
                if (rule == null)
                {
                    return;
                }
                // Rules ranked above the removed one move down by one, so priorities 1, 2, 3 with
                // 2 removed become 1, 2.
                foreach (WinlogonRule otherRule in dbContext.WinlogonRules.Where(r => r.Priority > rule.Priority))
                {
                    otherRule.Priority--;
                }
                dbContext.WinlogonRules.Remove(rule);
                // The shifted priorities and the removal are saved together in one SaveChanges
                // call.
                dbContext.SaveChanges();
            }
        }
    }
}
