/*
 * Abstract base for badge elements that run via Execute and dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;

public abstract class BadgeElement : IDisposable
{
	public abstract void Execute();

	public abstract void Dispose();
}
