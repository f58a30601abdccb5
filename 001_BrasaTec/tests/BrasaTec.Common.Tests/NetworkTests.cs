/*
 * Runs the port and TLS helpers against throwaway loopback listeners. LoopbackServer accepts
 * connections on a background task and either performs a TLS 1.2 server handshake with the test
 * PFX, writes a plain reply, or stays silent, which lets each test provoke success, refusal or
 * timeout. Disposing a server stops its listener, so the same port is then closed.
 */
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using BrasaTec.Common.Certificate;
using BrasaTec.Common.Network;
using Xunit;

namespace BrasaTec.Common.Tests
{
	public class NetworkTests
	{
		/// <summary>
		/// Accepts connections on 127.0.0.1 and, with a certificate, answers each with a TLS handshake
		/// (TLS 1.2 only, as current servers do), else with the plain reply if there is one.
		/// </summary>
		sealed class LoopbackServer : System.IDisposable
		{
			/// <summary>
			/// Port 0 lets the OS pick a free port; Port reads the assigned one after Start.
			/// </summary>
			readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
			public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

			public LoopbackServer(X509Certificate2 certificate = null, string plainReply = null)
			{
				_listener.Start();
				Task.Run(async () =>
				{
					while (true)
					{
						// Once Dispose stops the listener this accept throws, which ends the
						// loop's task.
						var client = await _listener.AcceptTcpClientAsync();
						if (certificate == null)
						{
							if (plainReply != null)
								await client.GetStream().WriteAsync(System.Text.Encoding.ASCII.GetBytes(plainReply), 0, plainReply.Length);
							// Without a certificate the connection is left open, so a client sees
							// it connect and then only the reply, if any.
							continue;
						}
						var tls = new SslStream(client.GetStream());
						// Not awaited, so the next accept proceeds while this handshake runs; the
						// client is disposed however the handshake ends.
						_ = tls.AuthenticateAsServerAsync(certificate, false, SslProtocols.Tls12, false)
							.ContinueWith(_ => client.Dispose());
					}
				});
			}

			public void Dispose() => _listener.Stop();
		}

		/// <summary>
		/// Each read loads a new certificate from the test PFX.
		/// </summary>
		static X509Certificate2 TestCertificate => new X509Certificate2(ServerFolder.TestData("server.pfx"), "password");

		[Fact]
		public void APortTestConnectsToAListeningPortAndExplainsAFailure()
		{
			int port;
			using (var server = new LoopbackServer())
			{
				port = server.Port;
				Assert.True(new TestPort { Hostname = "127.0.0.1", Port = port.ToString() }.PortIsOpen);
				Assert.True(NetworkUtil.CheckIfPortIsInUse(port));
			}

			// The listener from the block above is stopped, so this port now refuses.
			var closed = new TestPort { Hostname = "127.0.0.1", Port = port.ToString(), IsThinClient = true, TimeoutMilliseconds = 1000 };
			Assert.False(closed.PortIsOpen);
			Assert.StartsWith("The server address and port could not be connected to.\r\nPlease check", closed.ErrorMessage);
			// 70000 lies beyond the 0–65535 port range.
			var invalid = new TestPort { Hostname = "127.0.0.1", Port = "70000" };
			Assert.False(invalid.PortIsOpen);
			Assert.Equal("The port number is invalid.\r\nPlease check the port is correct.", invalid.ErrorMessage);
			Assert.False(new TestPort { Hostname = "", Port = "80" }.PortIsOpen);
		}

		[Fact]
		public void ATlsPortTestNeedsAHandshakeAndATrustedOrIgnoredCertificate()
		{
			using var tlsServer = new LoopbackServer(TestCertificate);
			using var plainServer = new LoopbackServer();

			Assert.True(new TestPort { Hostname = "127.0.0.1", Port = tlsServer.Port.ToString(), IgnoreCertificateErrors = true }.SslPortIsOpen);
			// Without IgnoreCertificateErrors the self-signed certificate fails validation.
			Assert.False(new TestPort { Hostname = "127.0.0.1", Port = tlsServer.Port.ToString(), TimeoutMilliseconds = 2000 }.SslPortIsOpen); // self-signed
			var plain = new TestPort { Hostname = "127.0.0.1", Port = plainServer.Port.ToString(), IgnoreCertificateErrors = true, TimeoutMilliseconds = 1000 };
			// The plain server never answers the handshake, so the 1000 ms timeout ends it.
			Assert.False(plain.SslPortIsOpen);
		}

		[Fact]
		public void TheServerCertificateIsFetchedFromATlsPort()
		{
			using var tlsServer = new LoopbackServer(TestCertificate);

			var fetch = new SSLServerCert();
			Assert.True(fetch.GetServerCertificate("127.0.0.1", tlsServer.Port));
			Assert.Equal(TestCertificate.Thumbprint, fetch.ServerCertificate.Thumbprint);
			// The certificate is returned even though validation reported errors.
			Assert.NotEqual(SslPolicyErrors.None, fetch.ServerCertificatePolicyErrors);
			Assert.True(SSLServerCert.IsUsingSSL("127.0.0.1", tlsServer.Port));

			using var httpServer = new LoopbackServer(plainReply: "HTTP/1.1 400 Bad Request\r\n\r\n");
			Assert.False(new SSLServerCert().GetServerCertificate("127.0.0.1", httpServer.Port)); // refused before any certificate came
		}
	}
}
