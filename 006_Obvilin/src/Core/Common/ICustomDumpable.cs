/*
 * Lets a type write its own dump into a StringBuilder, given a context.
 */
using System.Text;

namespace Obvilin.Core.Common
{
	public interface ICustomDumpable
	{
		void Dump(StringBuilder sb, ICustomDumpableContext context);
	}
}
