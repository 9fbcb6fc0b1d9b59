/*
 * Holds a client's host, port, TLS mode, user name, display name, domain and session id as a
 * mutable value whose equality, hash code and text form all read the same seven fields. Two
 * instances are equal when every field matches and both report the same runtime type. Clone and
 * the copying constructor give a separate instance with the same values, and Deconstruct hands the
 * fields back as a tuple.
 */
using System;
using Obvilin.Service.Shared;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

public sealed class ClientIdentity : IEquatable<ClientIdentity>
{
	private string host;
	private ushort port;
	private SMTPTLSMode application;
	private string username;
	private string displayName;
	private string domain;
	private Guid sessionId;

	public ClientIdentity(
		string host,
		ushort port,
		SMTPTLSMode application,
		string username,
		string displayName,
		string domain,
		Guid sessionId)
	{
		this.host = host;
		this.port = port;
		this.application = application;
		this.username = username;
		this.displayName = displayName;
		this.domain = domain;
		this.sessionId = sessionId;
	}

	/// <summary>
	/// Copies each of the seven fields from original; Clone relies on this, so any field added to
	/// the class must also be copied here.
	/// </summary>
	protected ClientIdentity(ClientIdentity original)
	{
		host = original.host;
		port = original.port;
		application = original.application;
		username = original.username;
		displayName = original.displayName;
		domain = original.domain;
		sessionId = original.sessionId;
	}

	/// <summary>
	/// Equality and hashing both include this, so only instances that report the same type can
	/// compare equal; here it always returns ClientIdentity.
	/// </summary>
	protected Type GetRuntimeType()
	{
		return typeof(ClientIdentity);
	}

	public string GetHost()
	{
		return host;
	}

	public void SetHost(string value)
	{
		host = value;
	}

	public ushort GetPort()
	{
		return port;
	}

	public void SetPort(ushort value)
	{
		port = value;
	}

	public SMTPTLSMode GetApplication()
	{
		return application;
	}

	public void SetApplication(SMTPTLSMode value)
	{
		application = value;
	}

	public string Username
	{
		get => username;
		set => username = value;
	}

	public string GetDisplayName()
	{
		return displayName;
	}

	public void SetDisplayName(string value)
	{
		displayName = value;
	}

	public string GetDomain()
	{
		return domain;
	}

	public void SetDomain(string value)
	{
		domain = value;
	}

	public Guid GetSessionId()
	{
		return sessionId;
	}

	public void SetSessionId(Guid value)
	{
		sessionId = value;
	}

	public override string ToString()
	{
		// The output is the two looked-up prefix strings, then each labelled field from
		// AppendFields, then a space and a closing brace; a null string field adds nothing.
		var builder = new StringBuilder(StringTable.Lookup(-274430186));
		builder.Append(StringTable.Lookup(-274346812));
		if (AppendFields(builder))
		{
			builder.Append(' ');
		}

		builder.Append('}');
		return builder.ToString();
	}

	protected bool AppendFields(StringBuilder builder)
	{
		// Throws InsufficientExecutionStackException instead of overflowing the stack when little
		// stack remains.
		RuntimeHelpers.EnsureSufficientExecutionStack();
		builder.Append(StringTable.Lookup(-274430195)).Append(GetHost());
		builder.Append(StringTable.Lookup(-274430173)).Append(GetPort().ToString());
		builder.Append(StringTable.Lookup(-274430125)).Append(GetApplication().ToString());
		builder.Append(StringTable.Lookup(-274378947)).Append(Username);
		builder.Append(StringTable.Lookup(-274430140)).Append(GetDisplayName());
		builder.Append(StringTable.Lookup(-274430088)).Append(GetDomain());
		builder.Append(StringTable.Lookup(-274430100)).Append(GetSessionId().ToString());
		// This always returns true, so ToString always adds the space before the closing brace.
		return true;
	}

	public static bool operator !=(ClientIdentity? left, ClientIdentity? right)
	{
		return !(left == right);
	}

	public static bool operator ==(ClientIdentity? left, ClientIdentity? right)
	{
		// Covers both arguments being the same instance and both being null; otherwise a null left
		// operand is unequal to a non-null right one.
		if ((object?)left == right)
		{
			return true;
		}

		return left is not null && left.Equals(right);
	}

	public override int GetHashCode()
	{
		// Each step multiplies the running hash by this factor and adds the next field's hash, so
		// field order matters, and a null string hashes as zero. Any setter call changes the
		// result, so an instance must not be changed while it is a key in a hash-based collection.
		const int factor = -1521134295;
		var hash = EqualityComparer<Type>.Default.GetHashCode(GetRuntimeType());
		hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(host);
		hash = hash * factor + EqualityComparer<ushort>.Default.GetHashCode(port);
		hash = hash * factor + EqualityComparer<SMTPTLSMode>.Default.GetHashCode(application);
		hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(username);
		hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(displayName);
		hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(domain);
		hash = hash * factor + EqualityComparer<Guid>.Default.GetHashCode(sessionId);
		return hash;
	}

	public override bool Equals(object? obj)
	{
		// Any object that is not a ClientIdentity becomes null here and so compares unequal.
		return Equals(obj as ClientIdentity);
	}

	public bool Equals(ClientIdentity? other)
	{
		if ((object)this == other)
		{
			return true;
		}

		// Strings compare ordinally and two null strings count as equal; these are the same seven
		// fields that GetHashCode combines, so equal instances hash alike.
		return other is not null
			&& GetRuntimeType() == other.GetRuntimeType()
			&& EqualityComparer<string>.Default.Equals(host, other.host)
			&& EqualityComparer<ushort>.Default.Equals(port, other.port)
			&& EqualityComparer<SMTPTLSMode>.Default.Equals(application, other.application)
			&& EqualityComparer<string>.Default.Equals(username, other.username)
			&& EqualityComparer<string>.Default.Equals(displayName, other.displayName)
			&& EqualityComparer<string>.Default.Equals(domain, other.domain)
			&& EqualityComparer<Guid>.Default.Equals(sessionId, other.sessionId);
	}

	public ClientIdentity Clone()
	{
		// The copy has its own fields, so its setters do not affect this instance.
		return new ClientIdentity(this);
	}

	/// <summary>
	/// Lets callers write var (host, port, application, username, displayName, domain, sessionId) =
	/// identity; values come through the getters in constructor order.
	/// </summary>
	public void Deconstruct(
		out string host,
		out ushort port,
		out SMTPTLSMode application,
		out string username,
		out string displayName,
		out string domain,
		out Guid sessionId)
	{
		host = GetHost();
		port = GetPort();
		application = GetApplication();
		username = Username;
		displayName = GetDisplayName();
		domain = GetDomain();
		sessionId = GetSessionId();
	}
}
