/*
 * Contract for an object that collects IDisposable instances through Add.
 */
using System;
namespace Obvilin.Core.Common.LocalDatabase
{
	public interface IDisposalAnchor
	{
		void Add (IDisposable disposable);
	}
}
