using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

// One-time HTTPS set-up for DraranorHttp: TLS 1.2 on runtimes that still default to older protocols, and a
// certificate check that takes the system's verdict and forgives only a revocation status nobody could fetch.
public class DraranorHttpCert {
	private static bool initialized = false;

	public static void Init() {
		if (initialized) {
			return;
		}

		if (ServicePointManager.SecurityProtocol != SecurityProtocolType.SystemDefault) {
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
		}
		ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;

		initialized = true;
	}

	private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) {
		if (errors == SslPolicyErrors.None) {
			return true;
		}
		if (errors != SslPolicyErrors.RemoteCertificateChainErrors || chain == null) {
			return false;
		}

		foreach (X509ChainStatus status in chain.ChainStatus) {
			if (status.Status != X509ChainStatusFlags.RevocationStatusUnknown && status.Status != X509ChainStatusFlags.OfflineRevocation) {
				return false;
			}
		}
		return true;
	}
}
