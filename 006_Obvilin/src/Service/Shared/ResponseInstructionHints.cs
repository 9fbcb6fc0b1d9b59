namespace Obvilin.Service.Shared
{
	/// <summary>These hints let the service suggest to the client what capabilities are requested in order to try again.</summary>
	public static class ResponseInstructionHints
	{
		/// <summary>
		/// Values are sent to clients, so changing them breaks clients that match on them.
		/// </summary>
		public const string EnterVerificationToken = "com.obvilin.enter-verification-token";
		public const string AuthenticateHardwareKey = "com.obvilin.authenticate-hardware-key";
	}
}
