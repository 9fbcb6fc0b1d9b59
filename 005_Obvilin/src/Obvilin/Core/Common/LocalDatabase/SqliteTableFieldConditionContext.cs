using System;
using System.Collections.Generic;

namespace Obvilin.Core.Common.LocalDatabase
{
    /// <summary>
    /// A context object that accumulates condition parameters when a condition produces SQL. Using the context like this avoids
    /// multiple allocations of lists and arrays and enables parameterization of query building.
    /// </summary>
    public class SqliteTableFieldConditionContext
    {
        /// <summary>
        /// Counter behind parameter names; it only grows, so names never repeat within one context.
        /// </summary>
        private int _parameterNum = 0;

        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        /// <summary>
        /// Created lazily, because most queries carry no GUID blob parameters.
        /// </summary>
        private HashSet<string> _guidBlobParameters; // these have a type indicator of 4 for things like WHERE id = ?, as otherwise it'll be convered to string

        public SqliteTableFieldConditionContext(bool forCreateIndex = false, bool isUpdateQuery = false, bool sqlDialect = false)
        {
            ForCreateIndex = forCreateIndex;
        }

        public bool ForCreateIndex { get; }

        /// <summary>
        /// Generate a unique parameter string to be included in the WHERE-type block. The context stores the actual VALUE to map
        /// to this parameter. The returned parameter name should be included DIRECTLY (unquoted) in the WHERE type block.
        /// Each call generates a unique parameter name.
        /// </summary>
        /// <param name="parameterValue">The value to claim the parameter for.</param>
        /// <returns>A unique parameter name.</returns>
        public string ClaimParameter(object parameterValue, bool isGuidBlob)
        {
            // Names run @param0, @param1 and so on, in the order conditions produce SQL.
            string ret = "@param" + _parameterNum++;
            _parameters.Add(ret, parameterValue);

            if (isGuidBlob)
            {
                if (_guidBlobParameters == null)
                    _guidBlobParameters = new HashSet<string>();

                _guidBlobParameters.Add(ret);
            }
            return ret;
        }

        /// <summary>
        /// The parameter names mapped to the SQL parameters. These names need to be added to the query, so that Sqlite
        /// knows the names of the parameters being used. Value can then be set on the each name in the query by value.
        /// </summary>
        /// <returns>The dictionary of parameter names and parameter values. Values can be null.</returns>
        public IReadOnlyDictionary<string, object> Parameters => _parameters;

        /// <summary>
        /// Lets the command builder mark a parameter as a blob instead of letting the value be
        /// bound as text.
        /// </summary>
        public bool IsParameterGuidBlob(string name)
        {
            return _guidBlobParameters != null && _guidBlobParameters.Contains(name);
        }
    }
}
