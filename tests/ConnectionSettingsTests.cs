/*
 * Checks that a connection through an HTTP proxy taken from the http_proxy environment variable is
 * refused with ProxyAuthenticationException when no credentials are set, and is described as an
 * authenticated proxy connection once a user and password are given. StartProxy runs a local
 * listener that answers 407 until a request carries a Proxy-Authorization header. The test sets
 * the environment variable and the static ShowDialog flag before its calls. In finally it restores
 * both and closes the listener, so later tests see neither.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Telrevex.ConnectionSettings;
using Xunit;

namespace Tvsu.Tests
{
    public class ConnectionSettingsTests
    {
        /// <summary>
        /// A proxy that asks for Basic credentials and answers 200 once it has them.
        /// </summary>
        private static HttpListener StartProxy(out int port)
        {
            // Port 0 makes the system pick a free port. It is read from the endpoint and released
            // again so that HttpListener can take the same port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener proxy = new HttpListener();
            proxy.Prefixes.Add("http://*:" + port + "/");
            proxy.Start();
            // The loop runs on a background thread so it does not keep the test process alive.
            // GetContext throws once the listener is closed, and the empty catch then ends the
            // thread.
            new Thread(delegate()
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = proxy.GetContext();
                        // Any value of the header counts: the credentials are never checked, so
                        // every request that carries them gets the default 200.
                        if (context.Request.Headers["Proxy-Authorization"] == null)
                        {
                            context.Response.StatusCode = 407;
                            context.Response.AddHeader("Proxy-Authenticate", "Basic realm=\"proxy\"");
                        }
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return proxy;
        }

        [Fact]
        public void ThroughAProxyTheCredentialsAreTriedAndRefusedOnesFailWithoutDialog()
        {
            int port;
            HttpListener proxy = StartProxy(out port);
            string previous = System.Environment.GetEnvironmentVariable("http_proxy");
            System.Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port + "/");
            // ShowDialog is static and is set before any call, so that a refused proxy ends in an
            // exception instead of waiting for the user.
            Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog = false;
            try
            {
                // The request never reaches the named host. It goes to the local proxy, which
                // answers 407 because no credentials are sent.
                Assert.Throws<ProxyAuthenticationException>(() => new Telrevex.ConnectionSettings.ConnectionSettings().GetConnectionForURL("http://updates.vendor.example/catalog.xml"));

                Telrevex.ConnectionSettings.ConnectionSettings withUser = new Telrevex.ConnectionSettings.ConnectionSettings();
                withUser.User = @"DOMAIN\jdoe";
                withUser.Password = "secret";
                ConnectionSettingsBean bean = withUser.GetConnectionForURL("http://updates.vendor.example/catalog.xml");

                Assert.Equal(CONNECTION_TYPE.PROXY, bean.ConnectionType);
                Assert.Equal("127.0.0.1", bean.HostAddress);
                Assert.Equal(port, bean.HostPort);
                Assert.True(bean.NeedsAuthentication);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("http_proxy", previous);
                Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog = true;
                proxy.Close();
            }
        }
    }
}
