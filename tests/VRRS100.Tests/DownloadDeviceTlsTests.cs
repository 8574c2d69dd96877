/*
 * Checks that the download program's private Download.FtpSession does not send a USER command to a
 * device whose certificate is untrusted. The test first makes a self-signed certificate with
 * openssl. A background task then plays an explicit FTPS device on a free loopback port: it greets
 * with 220, answers AUTH TLS with 234, performs a TLS 1.2 handshake, and records the first line it
 * reads over TLS. Once FtpSession has finished, stopping the listener ends the device task. The
 * test then asserts that no recorded line starts with USER.
 */
extern alias download;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using download::VR_RS100_Download.Logic;
using download::VR_RS100_Download.Sys;
using Xunit;

namespace VRRS100.Tests
{
    /// <summary>
    /// The download program's device connection (Download.FtpSession) to an FTPS server whose certificate nothing
    /// trusts (self-signed, made here by openssl): the user name is never sent over that connection.
    /// </summary>
    public class DownloadDeviceTlsTests : IDisposable
    {
        /// <summary>
        /// A unique temp folder per test instance holds the key, certificate and PKCS#12 files.
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "vrrs100-tls-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void NoLoginIsSentToADeviceWithAnUntrustedCertificate()
        {
            Directory.CreateDirectory(_dir);
            string key = Path.Combine(_dir, "key.pem"), cert = Path.Combine(_dir, "cert.pem"), pfx = Path.Combine(_dir, "cert.pfx");
            TranscriptionJobTests.Run("openssl", string.Format("req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=127.0.0.1 -keyout \"{0}\" -out \"{1}\"", key, cert));
            // The PKCS#12 file is written with SHA1/3DES protection and a SHA1 MAC, in place of
            // openssl's own defaults. Its password x is the one X509Certificate2 is opened with
            // below.
            TranscriptionJobTests.Run("openssl", string.Format("pkcs12 -export -inkey \"{0}\" -in \"{1}\" -out \"{2}\" -passout pass:x -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1", key, cert, pfx));
            X509Certificate2 serverCert = new X509Certificate2(pfx, "x");

            // A device answering explicit FTPS (220, AUTH TLS -> 234), that records the first command it reads after the handshake.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            List<string> commandsOverTls = new List<string>();
            // The loop accepts one connection after another until the listener is stopped. At that
            // point AcceptTcpClient throws SocketException or ObjectDisposedException, and the
            // task returns.
            Task device = Task.Run(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (SocketException) { return; } catch (ObjectDisposedException) { return; }
                    using (client)
                    using (NetworkStream net = client.GetStream())
                    {
                        StreamWriter plain = new StreamWriter(net) { AutoFlush = true, NewLine = "\r\n" };
                        StreamReader plainIn = new StreamReader(net);
                        plain.WriteLine("220 ready");
                        // A connection whose first command is not AUTH TLS is dropped, and the
                        // loop waits for the next one. The ?? "" covers a client that closes the
                        // connection before sending anything.
                        if (!(plainIn.ReadLine() ?? "").StartsWith("AUTH TLS")) continue;
                        plain.WriteLine("234 go ahead");
                        try
                        {
                            SslStream ssl = new SslStream(net, false);
                            // No client certificate is requested, only TLS 1.2 is offered, and
                            // revocation is not checked.
                            ssl.AuthenticateAsServer(serverCert, false, SslProtocols.Tls12, false);
                            // Only the first line after the handshake is recorded. If the client
                            // refuses the certificate, the handshake or the read throws one of the
                            // caught exceptions, and nothing is added.
                            string line = new StreamReader(ssl).ReadLine();
                            // The list is locked because it is also read on the test thread.
                            lock (commandsOverTls) commandsOverTls.Add(line);
                        }
                        catch (Exception ex) when (ex is AuthenticationException || ex is IOException) { }
                    }
                }
            });

            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // FtpSession is a private instance method, so it is found by reflection. Its arguments
            // are host, user name, password, port, device type, and a token that cancels after 30
            // seconds.
            MethodInfo session = typeof(Download).GetMethod("FtpSession", BindingFlags.NonPublic | BindingFlags.Instance);
            ((Task<bool>)session.Invoke(new Download(),
                new object[] { "127.0.0.1", "rs100ftp", "rs100pw", port, DEFINE_MainDeviceType._TypeSM, new CancellationTokenSource(30000).Token })).Wait();
            // Stopping the listener makes the pending AcceptTcpClient throw, which ends the device
            // task.
            listener.Stop();
            // Waits up to five seconds for the device task, so any line read after the handshake
            // is in the list before the assertion.
            device.Wait(5000);
            // A null entry, from a connection closed without a line, passes. So does an empty
            // list.
            lock (commandsOverTls) Assert.DoesNotContain(commandsOverTls, c => c != null && c.StartsWith("USER"));
        }
    }
}
