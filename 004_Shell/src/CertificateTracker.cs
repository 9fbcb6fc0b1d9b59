using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography.X509Certificates;

#nullable enable

public sealed class CertificateTracker : CriticalFinalizerObject
{
	public CertificateTracker()
	{
	}

	static CertificateTracker()
	{
		CertificateTracker.trackers = new ConditionalWeakTable<X509Certificate2, CertificateTracker>();
	}

	public static void Track(X509Certificate2 _)
	{
		CertificateTracker.trackers.GetOrCreateValue(_).certificate = _;
	}

	~CertificateTracker()
	{
		X509Certificate2? x509Certificate = this.certificate;
		if (x509Certificate == null)
		{
			return;
		}
		x509Certificate.Reset();
	}

	private X509Certificate2? certificate;

	private static readonly ConditionalWeakTable<X509Certificate2, CertificateTracker> trackers;
}
