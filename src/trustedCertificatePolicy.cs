/*
 * Certificate check installed by Agent.setStrictCertificatePolicy(false): a certificate passes
 * when validation reported no problem or only an untrusted root, and fails for every other problem
 * code.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
namespace RenlaNia
{
	/// <summary>
	/// Certificate policy that also accepts certificates with an untrusted root
	/// </summary>
	internal class trustedCertificatePolicy : ICertificatePolicy
    {
        // CERT_E_UNTRUSTEDROOT
        private const int CERT_E_UNTRUSTEDROOT = unchecked((int)0x800B0109);

        public trustedCertificatePolicy()
        {
        }

        public bool CheckValidationResult(ServicePoint sp, X509Certificate certificate, WebRequest request, int problem)
        {
            // A zero problem code means validation found nothing wrong.
            if (problem == CERT_E_UNTRUSTEDROOT || problem == 0)
            {
                return true;
            }
            return false;
        }
    }
}
