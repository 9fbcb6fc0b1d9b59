/*
 * Checks six-digit, 30-second SHA-1 TOTP codes against the key and rejects any matched time step
 * that was passed in at construction, already accepted here, or refused by the provider for this
 * account. On success it returns an admin-role descriptor; any rejection returns null.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using OtpNet;

internal sealed class TotpVerifier : AuthenticatorBase
{
	public TotpVerifier(
		AppContext context,
		byte[] key,
		TotpProvider provider,
		ImmutableHashSet<long> seenInitialCodes,
		string account)
	{
		_totp = new Totp(key, 30, OtpHashMode.Sha1, 6, null);
		_context = context;
		_provider = provider;
		_seenInitialCodes = seenInitialCodes;
		// ImmutableHashSet.Add returns a new set, so later additions never change
		// _seenInitialCodes.
		_usedCodes = seenInitialCodes;
		_account = account;
	}

	public async Task<(string, string)> RunAsync()
	{
		return (string.Empty, "Enter authentication code");
	}

	public EndpointDescriptor? Verify(string code)
	{
		// read receives the matched time step, not the code text, so replay checks key on the
		// step.
		var ok = _totp.VerifyTotp(code, out var read, null);
		if (!ok)
		{
			return null;
		}

		// Check and swap happen under one lock, so two concurrent calls with the same step cannot
		// both pass.
		lock (_usedLock)
		{
			if (_seenInitialCodes.Contains(read) || _usedCodes.Contains(read))
			{
				return null;
			}
			_usedCodes = _usedCodes.Add(read);
		}

		// Called outside the lock, after the step is already recorded locally. A step that another
		// verifier of the same user marked first is refused.
		if (!_provider.MarkUsed(_account, read))
		{
			return null;
		}

		return new EndpointDescriptor("Authenticator", true, true, true, true, true, UserRole.Admin);
	}

	private readonly object _usedLock = new();

	private ImmutableHashSet<long> _usedCodes;

	private readonly TotpProvider _provider;

	private readonly ImmutableHashSet<long> _seenInitialCodes;

	private readonly string _account;

	private readonly AppContext _context;

	private Totp _totp;
}
