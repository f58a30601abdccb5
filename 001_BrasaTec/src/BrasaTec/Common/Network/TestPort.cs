using Serilog;
using BrasaTec.Common.Extension;
using BrasaTec.Common.Machine;
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace BrasaTec.Common.Network {
  /// <summary>
  /// Checks whether Hostname and Port accept a plain TCP or TLS connection and leaves a readable
  /// message in ErrorMessage when they do not.
  /// </summary>
  public class TestPort {
    /// <summary>
    /// Whether the HostName and Port belong to a thin client or not.
    /// </summary>
    public bool IsThinClient = false;

    /// <summary>
    /// Whether to use the alternate Windows SSL TCP test.
    /// </summary>
    public bool UseAlternateWindowsTest = false;

    /// <summary>
    /// Whether to check the certificate for revocation.
    /// </summary>
    public bool CheckCertificateRevocation = false;

    /// <summary>
    /// These flags are combined by GetEnabledSslProtocols; with all four false the handshake is
    /// offered SslProtocols.None.
    /// </summary>
    public bool EnableTls10 = false;
    public bool EnableTls11 = false;
    public bool EnableTls12 = true;
    public bool EnableTls13 = false;

    /// <summary>
    /// Whether the port test returns an error.
    /// </summary>
    public bool HasError => ErrorMessage.Length > 0;

    /// <summary>
    /// Whether to ignore certificate errors.
    /// </summary>
    public bool IgnoreCertificateErrors { get; set; }

    /// <summary>
    /// Whether the port per HostName and Port is open.
    /// </summary>
    public bool PortIsOpen {
      get {
        // Each check starts clear, so HasError and ErrorMessage tell of the latest check alone.
        ErrorMessage = string.Empty;
        if (string.IsNullOrEmpty(Hostname) || string.IsNullOrEmpty(Port)) {
          ErrorMessage = $"The server address and port could not be connected to.\r\nPlease check your settings are correct.";
          return false;
        }
        // Unparsable text maps to -1 and is reported the same way as an out-of-range port.
        var iPort = Port.ToInt(-1);
        if (-1 == iPort) {
          ErrorMessage = $"The port number is invalid.\r\nPlease check the port is correct.";
          return false;
        }
        if (!NetworkUtil.IsValidPort(iPort)) {
          ErrorMessage = $"The port number is invalid.\r\nPlease check the port is correct.";
          return false;
        }
        if (!NetworkUtil.IsValidAddress(Hostname)) {
          ErrorMessage = $"The server address can't be resolved or is invalid.\r\nPlease check the server address is correct.";
          return false;
        }

        // IPv4 is tried first, then IPv6; either success returns true, and ErrorMessage is set
        // only when both fail.
        if (Arch.IsRunningOnMono) {
          if (MonoPortTest(Hostname, iPort)) {
            return true;
          }

          if (MonoPortTest(Hostname, iPort, true)) {
            return true;
          }
        }
        else {
          if (WindowsPortTest(Hostname, iPort)) {
            return true;
          }

          if (WindowsPortTest(Hostname, iPort, true)) {
            return true;
          }
        }

        ErrorMessage = $"The server address and port could not be connected to.";

        // Thin clients get the extra hint about internet connection and firewall.
        if (IsThinClient) {
          ErrorMessage += $"\r\nPlease check your settings are correct.\r\nIf they are correct, then check your internet connection and firewall.";
        }

        return false;
      }
    }

    /// <summary>
    /// Whether the SSL port per HostName and Port is open.
    /// </summary>
    public bool SslPortIsOpen {
      get {
        ErrorMessage = string.Empty;
        if (string.IsNullOrEmpty(Hostname) || string.IsNullOrEmpty(Port)) {
          ErrorMessage = $"The server address and port could not be connected to.\r\nPlease check your settings are correct.";
          return false;
        }
        var iPort = Port.ToInt(-1);
        if (-1 == iPort) {
          ErrorMessage = $"The port number is invalid.\r\nPlease check the port is correct.";
          return false;
        }
        if (!NetworkUtil.IsValidPort(iPort)) {
          ErrorMessage = $"The port number is invalid.\r\nPlease check the port is correct.";
          return false;
        }
        if (!NetworkUtil.IsValidAddress(Hostname)) {
          ErrorMessage = $"The server address can't be resolved or is invalid.\r\nPlease check the server address is correct.";
          return false;
        }

        if (Arch.IsRunningOnMono) {
          if (MonoPortSslTest(Hostname, iPort)) {
            return true;
          }

          if (MonoPortSslTest(Hostname, iPort, true)) {
            return true;
          }
        }
        else {
          // The same test is repeated over IPv6 when the IPv4 attempt fails.
          if (UseAlternateWindowsTest ? WindowsSSLPortTestAlternate(Hostname, iPort) : WindowsSslPortTest(Hostname, iPort)) {
            return true;
          }

          if (UseAlternateWindowsTest ? WindowsSSLPortTestAlternate(Hostname, iPort, true) : WindowsSslPortTest(Hostname, iPort, true)) {
            return true;
          }
        }

        ErrorMessage = $"The server address and port could not be connected to.";

        if (IsThinClient) {
          ErrorMessage += $"\r\nPlease check your settings are correct.\r\nIf they are correct, then check your internet connection and firewall.";
        }
        return false;
      }
    }

    // Wrap TcpClient connect & timeout, eliminate pattern duplication
    internal bool ConnectTcpClientWithTimeout(TcpClient tcp, string host, int port) {
      // Reset on each call so TimedOut reflects only the most recent connect or handshake.
      TimedOut = false;
      try {
        // Wait returns false after TimeoutMilliseconds while the connect keeps running; the using
        // block around the caller disposes the client.
        if (!tcp
              .ConnectAsync(host, port)
              .Wait(TimeoutMilliseconds)) {
          TimedOut = true;
          return false; // Timed out
        }

        return tcp.Connected;
      }
      catch (AggregateException ae) when (ae.InnerException is SocketException || ae.InnerException is IOException) {
        // Connection failed at the inner exception level
        return false;
      }
      catch (SocketException) {
        return false;
      }
      catch (IOException) {
        return false;
      }
    }

    // Reusable method for SSL stream authentication with timeout
    internal bool AuthenticateSslStreamWithTimeout(SslStream sslStream, string host) {
      TimedOut = false;
      try {
        // The synchronous handshake runs on a pool thread so it can be bounded by
        // TimeoutMilliseconds; on timeout the task is abandoned, not cancelled.
        if (!Task
              .Run(() => {
                sslStream.AuthenticateAsClient(
                  host,
                  new X509CertificateCollection(),
                  GetEnabledSslProtocols(),
                  CheckCertificateRevocation
                );
              })
              .Wait(TimeoutMilliseconds)) {
          TimedOut = true;
          return false; // Authentication timed out
        }

        return sslStream.IsAuthenticated;
      }
      catch (AggregateException ae) when (ae.InnerException is AuthenticationException || ae.InnerException is IOException) {
        return false;
      }
      catch (AuthenticationException) {
        return false;
      }
      catch (IOException) {
        return false;
      }
    }

    /// <summary>
    /// Open a connection to a specified TCP port (used for standard test on Mono OS)
    /// </summary>
    /// <returns>True if the connection can be opened</returns>
    internal bool MonoPortTest(string host, int port, bool useIPv6 = false) {
      // The client is bound to one address family, so an IPv4-only host fails the IPv6 attempt and
      // the reverse.
      using (var tcp = new TcpClient(useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) {
        // we don't want to delay most types of data
        tcp.NoDelay = true;
        tcp.ReceiveTimeout = TimeoutMilliseconds;
        tcp.SendTimeout = TimeoutMilliseconds;

        try {
          return ConnectTcpClientWithTimeout(tcp, host, port);
        }
        catch (ArgumentOutOfRangeException) { }
        catch (ArgumentNullException) { }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
        catch { }

        return false;
      }
    }

    /// <summary>
    /// Open a connection to a specified TCP port (used for SSL test on Mono OS)
    /// </summary>
    /// <returns>True if the connection can be opened</returns>
    internal bool MonoPortSslTest(string host, int port, bool useIPv6 = false) {
      using (var tcp = new TcpClient(useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) {
        // we don't want to delay most types of data
        tcp.NoDelay = true;
        tcp.ReceiveTimeout = TimeoutMilliseconds;
        tcp.SendTimeout = TimeoutMilliseconds;

        SslStream sslStream = null;

        try {
          if (!ConnectTcpClientWithTimeout(tcp, host, port)) {
            return false;
          }

          sslStream = new SslStream(tcp.GetStream(), false, ValidateServerCertificate, null);

          return AuthenticateSslStreamWithTimeout(sslStream, host);
        }
        catch (ArgumentOutOfRangeException) { }
        catch (ArgumentNullException) { }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
        catch { }
        finally {
          // Closing the stream also closes the underlying network stream because
          // leaveInnerStreamOpen is false.
          sslStream?.Close();
        }

        return false;
      }
    }

    /// <summary>
    /// Open a connection to a specified TCP port (used for Public HTTP on Windows OS)
    /// </summary>
    /// <returns>True if the connection can be opened</returns>
    internal bool WindowsPortTest(string host, int port, bool useIPv6 = false) {
      using (var tcp = new TcpClient(useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) {
        // we don't want to delay most types of data
        tcp.NoDelay = true;
        tcp.ReceiveTimeout = TimeoutMilliseconds;
        tcp.SendTimeout = TimeoutMilliseconds;

        try {
          return ConnectTcpClientWithTimeout(tcp, host, port);
        }
        catch (ArgumentOutOfRangeException) { }
        catch (ArgumentNullException) { }
        catch (ArgumentException) { }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
        catch (SecurityException) { }
        catch (AbandonedMutexException) { }
        catch (InvalidOperationException) { }
        catch { }

        return false;
      }
    }

    public bool TimedOut { get; set; }

    /// <summary>
    /// Starts from None, so clearing a flag in the else branches changes nothing; the result holds
    /// exactly the enabled versions.
    /// </summary>
    internal SslProtocols GetEnabledSslProtocols() {
      var enabledSslProtocols = SslProtocols.None;

      if (EnableTls10) { // .NET 3.5 and newer
        enabledSslProtocols |= SslProtocols.Tls;
      }
      else { // 'remove flag'
        enabledSslProtocols &= ~SslProtocols.Tls;
      }

      if (EnableTls11) { // .NET Fx 4.5 and newer
        enabledSslProtocols |= SslProtocols.Tls11;
      }
      else { // 'remove flag'
        enabledSslProtocols &= ~SslProtocols.Tls11;
      }

      if (EnableTls12) { // .NET Fx 4.5 and newer
        enabledSslProtocols |= SslProtocols.Tls12;
      }
      else { // 'remove flag'
        enabledSslProtocols &= ~SslProtocols.Tls12;
      }

      if (EnableTls13) {
        enabledSslProtocols |= SslProtocols.Tls13;
      }
      else { // 'remove flag'
        enabledSslProtocols &= ~SslProtocols.Tls13;
      }

      return enabledSslProtocols;
    }

    /// <summary>
    /// Open a SSL connection to a specified TCP port (used for SSL Test on Windows OS)
    /// </summary>
    /// <returns>True if the SSL connection can be opened</returns>
    internal bool WindowsSslPortTest(string host, int port, bool useIPv6 = false) {
      using (var tcp = new TcpClient(useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) {
        SslStream sslStream = null;

        // we don't want to delay most types of data
        tcp.NoDelay = true;
        tcp.ReceiveTimeout = TimeoutMilliseconds;
        tcp.SendTimeout = TimeoutMilliseconds;

        try {
          if (!ConnectTcpClientWithTimeout(tcp, host, port)) {
            return false;
          }

          // Read and write timeouts limit each stream operation during the handshake, in addition
          // to the overall wait.
          sslStream = new SslStream(tcp.GetStream(), false, ValidateServerCertificate, null) {
            ReadTimeout = TimeoutMilliseconds,
            WriteTimeout = TimeoutMilliseconds
          };

          return AuthenticateSslStreamWithTimeout(sslStream, host);
        }
        catch (TaskCanceledException) {
          TimedOut = true;
          return false; // This typically happens when the stream times out
        }
        catch (OperationCanceledException) {
          TimedOut = true;
          return false; // This typically happens when the stream times out
        }
        catch (Exception) {
          return false;
        }
        finally {
          sslStream?.Close();
        }
      }
    }
    
    /// <summary>
    /// Clears CertificateErrorMessage on every validation, so it describes only the latest
    /// handshake; IgnoreCertificateErrors accepts any certificate.
    /// </summary>
    internal bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
      CertificateErrorMessage = "";
      if (IgnoreCertificateErrors) {
        return true;
      }

      if (sslPolicyErrors == SslPolicyErrors.None) {
        return true;
      }

      CertificateErrorMessage = $"Certificate validation failed: {sslPolicyErrors}";
      return false;
    }

    /// <summary>
    /// Open a SSL connection to a specified TCP port (alternate SSL test on Windows OS)
    /// </summary>
    /// <returns>True if the SSL connection can be opened</returns>
    internal bool WindowsSSLPortTestAlternate(string host, int port, bool useIPv6 = false) {
      return WindowsSslPortTest(host, port, useIPv6);
    }

    public string Hostname = string.Empty;
    public string Port = string.Empty;
    /// <summary>
    /// Applies separately to connect, handshake and socket send/receive, so one attempt can take
    /// several times this value, and each test may run twice.
    /// </summary>
    public int TimeoutMilliseconds = 5000;

    public string ErrorMessage = string.Empty;
    public string CertificateErrorMessage { get; internal set; } = string.Empty;
  }
}
