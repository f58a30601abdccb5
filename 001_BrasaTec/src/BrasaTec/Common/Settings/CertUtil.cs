/*
 * Answers whether a certificate with a given thumbprint is in a Windows certificate store, through
 * one store-scanning method that the My and Root wrappers call with a fixed store name. The two
 * detail-based checks look in the LocalMachine store and return false without opening any store
 * when the details, certificate or thumbprint are null.
 */
using System.Security.Cryptography.X509Certificates;
using BrasaTec.Common.Crypto;

namespace BrasaTec.Common.Settings
{
	class CertUtil
	{
		public static bool IsInCertificateStoreMy(CertificateDetails certificateDetails)
		{
			if (certificateDetails?.Certificate?.Thumbprint != null)
			{
				return CertUtil.HasMyCertificateInstalled(StoreLocation.LocalMachine, certificateDetails.Certificate.Thumbprint, out _);
			}
			return false;
		}

		public static bool IsInCertificateStoreTrustedRoots(CertificateDetails certificateDetails)
		{
			if (certificateDetails?.Certificate?.Thumbprint != null)
			{
				return CertUtil.HasRootCertificateInstalled(StoreLocation.LocalMachine, certificateDetails.Certificate.Thumbprint);
			}
			return false;
		}

		public static bool HasCertificateInstalled(StoreName storeName, StoreLocation storeLocation, string thumbprint, out bool HasPrivateKey)
		{
			HasPrivateKey = false;
			X509Store x509Store = null;
			try
			{
				x509Store = new X509Store(storeName, storeLocation);
				x509Store.Open(OpenFlags.ReadOnly);
				foreach (X509Certificate2 current in x509Store.Certificates)
				{
					// Thumbprints match regardless of case, and the first match ends the scan and
					// reports whether that certificate carries a private key.
					if (string.Equals(thumbprint, current.Thumbprint, System.StringComparison.InvariantCultureIgnoreCase))
					{
						HasPrivateKey = current.HasPrivateKey;
						return true;
					}
				}
			}
			finally
			{
				// Only Close failures are swallowed; an exception from creating or opening the
				// store still propagates after this block.
				try
				{
					x509Store?.Close();
				}
				catch
				{
					// ignored
				}
			}
			return false;
		}

		public static bool HasRootCertificateInstalled(StoreLocation storeLocation, string thumbprint)
		{
			return CertUtil.HasCertificateInstalled(StoreName.Root, storeLocation, thumbprint, out _);
		}

		public static bool HasMyCertificateInstalled(StoreLocation storeLocation, string thumbprint, out bool HasPrivateKey)
		{
			return CertUtil.HasCertificateInstalled(StoreName.My, storeLocation, thumbprint, out HasPrivateKey);
		}
	}
}
