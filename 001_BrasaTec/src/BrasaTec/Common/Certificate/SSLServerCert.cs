/*
 * Opens a TLS client handshake to a host and port, either to capture the server's certificate and
 * its policy errors or only to test whether the endpoint speaks TLS. It also adds certificates to
 * a Windows Root store. GetServerCertificate depends on the instance validation callback, which
 * runs inside AuthenticateAsClient and fills ServerCertificate and ServerCertificatePolicyErrors.
 * Read those only after the method returns true. IsUsingSSL uses a static callback and keeps no
 * state.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Security.Cryptography;
using BrasaTec.Common.Debugging;

namespace BrasaTec.Common.Certificate
{
	public class SSLServerCert
	{
		/// <summary>
		/// Null until a handshake delivers a certificate, so reading the two properties below
		/// before then throws NullReferenceException.
		/// </summary>
		public X509Certificate2 ServerCertificate;

		public SslPolicyErrors ServerCertificatePolicyErrors;

		public string ServerCertificateCN
		{
			get { return (ServerCertificate.Subject); }
		}

		public byte[] ServerCertificateData
		{
			get { return (ServerCertificate.Export(X509ContentType.Cert)); }
		}

		public bool GetServerCertificate(string server, int port)
		{
			try
			{
				// Ten seconds, applied to both the socket and the SslStream.
				int timeout = 10 * 1000; // milliseconds
				using (
					TcpClient tcpClient = new TcpClient(server, port)
						{
							ReceiveTimeout = timeout,
							SendTimeout = timeout
						})
				{
					using (
						SslStream sslStream = new SslStream(
							tcpClient.GetStream(),
							false,
							new RemoteCertificateValidationCallback(App_CertificateValidation))
							{
								ReadTimeout = timeout,
								WriteTimeout = timeout
							})
					{
						// SslProtocols.None lets the operating system choose the protocol version,
						// and false skips revocation checks. The empty collection means no client
						// certificate is offered.
						sslStream.AuthenticateAsClient(server, new X509CertificateCollection(),
													   SslProtocols.None, false);
					}
				}
			}
			catch (AuthenticationException)
			{
				// this can happen without having a one to one mapping via the certificate policy
				// NOT a failure when the cert came before the handshake was refused.
				return (ServerCertificate != null);
			}
			catch (IOException)
			{
				// I/O failures such as timeouts or a dropped connection return false, even if the
				// callback already stored a certificate.
				return (false);
			}
			catch (Exception)
			{
				return (false);
			}

			// Reaching here means the callback returned true, so no policy errors were reported.
			return (true);
		}

		private bool App_CertificateValidation(object sender, X509Certificate certificate, X509Chain chain,
											   SslPolicyErrors sslPolicyErrors)
		{
			// If the certificate is a valid, signed certificate, return true.
			if (certificate == null)
				return (sslPolicyErrors == SslPolicyErrors.None);

			// convert the incoming certificate into the 2 version
			// Convert X509Cert -> Byte[] -> X509Cert2
			byte[] certData = certificate.Export(X509ContentType.Cert);
			// The certificate is exported to DER bytes and re-created as an X509Certificate2 so
			// the fuller type can be stored.
			ServerCertificate = new X509Certificate2(certData);

			ServerCertificatePolicyErrors = sslPolicyErrors;

			// Returning false aborts the handshake with AuthenticationException, which
			// GetServerCertificate still counts as success when a certificate was captured.
			return (sslPolicyErrors == SslPolicyErrors.None);
		}

		public static void InstallRootTrustedCert(X509Certificate2 certificate2)
		{
			try
			{
				// Writing to the LocalMachine Root store generally needs administrator rights.
				// Failures are only printed to the console, so callers cannot tell whether the
				// install worked.
				X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);

				store.Open(OpenFlags.ReadWrite);

				store.Add(new X509Certificate2(certificate2));

				store.Close();
			}
			catch (CryptographicException e)
			{
				Console.WriteLine(e);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public static void InstallUserTrustedCert(X509Certificate2 certificate2)
		{
			// Unlike the machine-wide version, exceptions here reach the caller, and Windows may
			// ask the user to confirm adding to the Root store.
			X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);

			store.Open(OpenFlags.ReadWrite);

			store.Add(new X509Certificate2(certificate2));

			store.Close();
		}

		public static bool IsUsingSSL(string server, int port)
		{
			DebugHooks.TraceWriteLine(String.Format("SSLServerCert.IsUsingSSL: server={0} port={1}", server, port));

			Exception exception = null;

			try
			{
				// A shorter timeout than GetServerCertificate, since only protocol detection is
				// needed.
				int timeout = 5 * 1000; // milliseconds
				using (
					TcpClient tcpClient = new TcpClient(server, port)
						{
							ReceiveTimeout = timeout,
							SendTimeout = timeout
						})
				{
					using (
						SslStream sslStream = new SslStream(
							tcpClient.GetStream(),
							false,
							new RemoteCertificateValidationCallback(App_CertificateValidation_Accept)
							)
							{
								ReadTimeout = timeout,
								WriteTimeout = timeout
							})
					{
						sslStream.AuthenticateAsClient(server, new X509CertificateCollection(),
													   SslProtocols.None, false);
						DebugHooks.TraceWriteLine("SSLServerCert.IsUsingSSL: Send/Receive from the sslStream");
						return (true);
					}
				}
			}
			catch (AuthenticationException)
			{
				// An authentication failure still means the peer answered with TLS, so an
				// untrusted certificate counts as SSL in use.
				return (true);
			}
			catch (IOException e)
			{
				// A peer that does not speak TLS usually closes the connection or sends non-TLS
				// bytes, which surfaces as IOException.
				DebugHooks.TraceWriteLine("SSLServerCert.IsUsingSSL: Not a server SSL socket");
				exception = e;
				return (false);
			}
			catch (Exception e)
			{
				exception = e;
				return (false);
			}
			finally
			{
				// Only the failure paths set exception, so success and authentication-failure
				// returns log nothing here.
				if (exception != null)
				{
					DebugHooks.TraceWriteLine(String.Format("SSLServerCert.IsUsingSSL: exception={0}", exception));
				}
			}
		}

		private static bool App_CertificateValidation_Accept(object sender, X509Certificate certificate, X509Chain chain,
															 SslPolicyErrors sslPolicyErrors)
		{
			// Rejecting a certificate is harmless here, because IsUsingSSL maps the resulting
			// AuthenticationException to true.
			return (sslPolicyErrors == SslPolicyErrors.None);
		}
	}
}
