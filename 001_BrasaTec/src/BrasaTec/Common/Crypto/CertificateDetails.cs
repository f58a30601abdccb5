using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BrasaTec.Common.Crypto
{
	/// <summary>
	/// One certificate loaded from a PFX, PEM or CRT file, or handed in, with the checks and texts
	/// that the TLS settings show.
	/// </summary>
	public class CertificateDetails
	{
		public X509Certificate2 Certificate { get; private set; }

		/// <summary>
		/// A PFX is opened with the password; a PEM or CRT file holds the certificate alone. False
		/// when the file can't be read as a certificate.
		/// </summary>
		public bool LoadCertificate(string path, string password = null)
		{
			try
			{
				Certificate = string.IsNullOrEmpty(password)
					? new X509Certificate2(path)
					: new X509Certificate2(path, password, X509KeyStorageFlags.Exportable);
				return true;
			}
			catch (CryptographicException)
			{
				Certificate = null;
				return false;
			}
		}

		public void LoadCertificate(X509Certificate2 certificate)
		{
			Certificate = certificate;
		}

		public bool IsValidDate => Certificate != null && DateTime.Now >= Certificate.NotBefore && DateTime.Now <= Certificate.NotAfter;

		/// <summary>
		/// True when the chain of the certificate builds to a trusted root.
		/// </summary>
		public bool IsVerified => Certificate != null && Certificate.Verify();

		public string GetDetails => Certificate == null
			? string.Empty
			: $"Subject: {Certificate.GetNameInfo(X509NameType.SimpleName, false)}{Environment.NewLine}" +
			  $"Issuer: {Certificate.GetNameInfo(X509NameType.SimpleName, true)}{Environment.NewLine}" +
			  $"Valid from: {Certificate.NotBefore:yyyy-MM-dd HH:mm} to {Certificate.NotAfter:yyyy-MM-dd HH:mm}{Environment.NewLine}" +
			  $"Thumbprint: {Certificate.Thumbprint}";

		/// <summary>
		/// Key algorithm and size, such as "RSA 2048"; empty when nothing is loaded.
		/// </summary>
		public string GetStrength => Certificate == null
			? string.Empty
			: $"{Certificate.PublicKey.Oid.FriendlyName} {Certificate.PublicKey.Key.KeySize}";

		public void ShowX509Certificate2UI()
		{
			if (Certificate != null)
				X509Certificate2UI.DisplayCertificate(Certificate);
		}
	}

	/// <summary>
	/// Reads a certificate from a PEM file. The calling program supplies it to Tls.
	/// </summary>
	public interface ICertParser
	{
		X509Certificate2 LoadCertificatePem(string path);
	}
}
