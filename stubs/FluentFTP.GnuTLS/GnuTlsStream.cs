// Stand-in for the NuGet package FluentFTP.GnuTLS (not served here): the members the download
// program calls (GnuTlsStream as FluentFTP's CustomStream, GnuConfig and its option enums). The
// TLS work is handed on to the framework's SslStream; the protocol versions are the ones the
// config's Protocol_Tls* options include and do not exclude. The other GnuTLS settings (suite,
// profile, ALPN, advanced options, log level) are held but have no SslStream counterpart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using FluentFTP.Client.BaseClient;
using FluentFTP.GnuTLS.Enums;
using FluentFTP.Streams;

namespace FluentFTP.GnuTLS.Enums
{
    public enum GnuSuite { Normal }

    public enum GnuProfile { None }

    public enum GnuAdvanced { None }

    public enum GnuOperator { Include, Exclude }

    public enum GnuCommand { Protocol_Tls10, Protocol_Tls11, Protocol_Tls12, Protocol_Tls13 }
}

namespace FluentFTP.GnuTLS
{
    public class GnuOption
    {
        public GnuOption(GnuOperator op, GnuCommand command)
        {
            Operator = op;
            Command = command;
        }

        public GnuOperator Operator { get; }

        public GnuCommand Command { get; }
    }

    public class GnuConfig : IFtpStreamConfig
    {
        public int LogLevel { get; set; }

        public GnuSuite SecuritySuite { get; set; } = GnuSuite.Normal;

        public List<GnuOption> SecurityOptions { get; set; } = new List<GnuOption>();

        public GnuProfile SecurityProfile { get; set; } = GnuProfile.None;

        public string SetALPNControlConnection { get; set; } = string.Empty;

        public string SetALPNDataConnection { get; set; } = string.Empty;

        public List<GnuAdvanced> AdvancedOptions { get; set; } = new List<GnuAdvanced>();

        /// <summary>The TLS versions the options include and do not exclude (none included: the system's choice).</summary>
        public SslProtocols GetProtocols()
        {
            SslProtocols included = SslProtocols.None;
            SslProtocols excluded = SslProtocols.None;
            foreach (GnuOption option in SecurityOptions)
            {
                SslProtocols p = ToProtocol(option.Command);
                if (option.Operator == GnuOperator.Include) { included |= p; } else { excluded |= p; }
            }
            return included & ~excluded;
        }

        private static SslProtocols ToProtocol(GnuCommand command)
        {
            switch (command)
            {
                case GnuCommand.Protocol_Tls10: return SslProtocols.Tls;
                case GnuCommand.Protocol_Tls11: return SslProtocols.Tls11;
                case GnuCommand.Protocol_Tls12: return SslProtocols.Tls12;
                default: return (SslProtocols)12288; // Tls13
            }
        }
    }

    /// <summary>A failed TLS handshake.</summary>
    public class GnuTlsException : Exception
    {
        public GnuTlsException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>TLS stream for FluentFTP's control and data connections.</summary>
    public class GnuTlsStream : IFtpStream
    {
        private SslStream _ssl;

        public void Init(BaseFtpClient client, string targetHost, Socket socket,
            CustomRemoteCertificateValidationCallback customRemoteCertificateValidation,
            bool isControl, IFtpStream controlConnStream, IFtpStreamConfig config)
        {
            GnuConfig gnuConfig = config as GnuConfig ?? new GnuConfig();
            _ssl = new SslStream(new NetworkStream(socket, false), false,
                (sender, certificate, chain, errors) => customRemoteCertificateValidation(sender, certificate, chain,
                    errors == SslPolicyErrors.None ? string.Empty : errors.ToString()));
            try
            {
                _ssl.AuthenticateAsClient(targetHost, null, gnuConfig.GetProtocols(), false);
            }
            catch (Exception ex) when (ex is AuthenticationException || ex is IOException)
            {
                throw new GnuTlsException("TLS handshake failed: " + ex.Message, ex);
            }
        }

        public Stream GetBaseStream() => _ssl;

        public bool CanRead() => _ssl != null && _ssl.CanRead;

        public bool CanWrite() => _ssl != null && _ssl.CanWrite;

        public SslProtocols GetSslProtocol() => _ssl?.SslProtocol ?? SslProtocols.None;

        public string GetCipherSuite() => _ssl == null ? string.Empty : string.Format("{0}-{1}-{2}", _ssl.KeyExchangeAlgorithm, _ssl.CipherAlgorithm, _ssl.HashAlgorithm);

        public void Dispose()
        {
            _ssl?.Dispose();
            _ssl = null;
        }
    }
}
