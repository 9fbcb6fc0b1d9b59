using System;
using System.Linq;

namespace Obvilin.Client
{
	/// <summary>
	/// Represents the result on services support.
	/// </summary>
	[Serializable]
	public class SupportResult
	{
		#region fields

		private readonly Support _support;
		private readonly Obvilin.ProviderInterface.DiagnosticMessage[] _diagnosticMessages;

		#endregion  // fields

		#region constructor

		/// <summary>
		/// Create a new SupportResult instance for the specified support and list of diagnostic messages.
		/// </summary>
		public SupportResult (Support support, System.Collections.Generic.IEnumerable<Obvilin.ProviderInterface.DiagnosticMessage> diagnosticMessages)
		{
			_support = support;
			// Null becomes an empty array, so DiagnosticMessages is never null; ToArray also
			// copies, so later changes to the passed collection do not show here.
			_diagnosticMessages = (diagnosticMessages ?? new Obvilin.ProviderInterface.DiagnosticMessage[0]).ToArray ();
		}

		#endregion  // constructor

		#region methods

		public override string ToString ()
		{
			// Each message shows its warning; the fix is appended, wrapped in fixed text, only
			// when it holds more than whitespace.
			return string.Format(global::StringResolver.GetString(2036209086), Support, string.Join(global::StringResolver.GetString(2036264066), DiagnosticMessages.Select(dm =>
                string.Format(global::StringResolver.GetString(2036209116), dm.Warning, string.IsNullOrWhiteSpace(dm.Fix) ? string.Empty : (global::StringResolver.GetString(2036250323) + dm.Fix + global::StringResolver.GetString(2036209133)))))
            );
		}

		#endregion  // methods

		#region properties

		/// <summary>
		/// Returns a diagnostic message enumerable (automically converted from some kind of ICollection to array).
		/// </summary>
		public Obvilin.ProviderInterface.DiagnosticMessage[] DiagnosticMessages
		{
			get
			{
				return _diagnosticMessages;
			}
		}

		/// <summary>
		/// Return the specified support level.
		/// </summary>
		public Support Support
		{
			get
			{
				return _support;
			}
		}

		#endregion  // properties
	}
}
