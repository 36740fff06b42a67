// Stand-in for SocksSSLConnector, the outside library that downloads over HTTP or HTTPS through a
// SOCKS proxy (not in this tree and not served as a package). Written from its callers: only the
// members they call. It speaks SOCKS 5 (no authentication) to the proxy and HTTP/1.0 to the server.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SocksSSLConnector
{
    /// <summary>
    /// Receives the number of bytes of the body read so far.
    /// </summary>
    public delegate void socksDownloadingDelegate(long size);

    public class SocksConnector
    {
        private const int MAX_REDIRECTS = 6;

        public string url;
        public string SubjectInfo = "";
        public string responseHeaders = "";
        public long ContentLength;

        private string proxyHost;
        private int proxyPort;
        private string serverName;
        private string objectName;
        private string method = "GET";
        private string request;
        private string localPath;
        private int blockSize = 4096;
        private bool allowAutoRedirect = true;
        private StringBuilder requestHeaders = new StringBuilder();
        private TcpClient client;
        private Stream stream;
        private string status = "";
        private long progress;
        private bool cancel;

        public void ProxyName(string proxy)
        {
            // socks=host:port
            string address = proxy.Substring(proxy.IndexOf('=') + 1);
            proxyHost = address.Substring(0, address.LastIndexOf(':'));
            proxyPort = int.Parse(address.Substring(address.LastIndexOf(':') + 1));
        }

        public void ServerName(string name) { serverName = name; }

        public void ObjectName(string name) { objectName = name; }

        public void Method(string name) { if (name != null) method = name; }

        public void Request(string body) { request = body; }

        public void LocalPath(string path) { localPath = path; }

        public void BlockSize(int size) { blockSize = size; }

        // the caller checks the server certificate against its list through SubjectInfo
        public void Certificates(string[] certificates) { }

        public void AllowAutoRedirect(bool allow) { allowAutoRedirect = allow; }

        public void AddRequestHeaders(string header)
        {
            requestHeaders.Append(header.Trim('\r', '\n')).Append("\r\n");
        }

        /// <summary>
        /// Opens the connection to the server through the proxy (and its TLS session for https).
        /// </summary>
        public void SocksWebConnect()
        {
            Uri uri = new Uri(url);
            client = new TcpClient(proxyHost, proxyPort);
            stream = client.GetStream();
            stream.Write(new byte[] { 5, 1, 0 }, 0, 3);
            byte[] answer = ReadBytes(2);
            if (answer[0] != 5 || answer[1] != 0)
            {
                throw new IOException("The SOCKS proxy refused the connection");
            }
            byte[] host = Encoding.ASCII.GetBytes(serverName);
            MemoryStream connect = new MemoryStream();
            connect.Write(new byte[] { 5, 1, 0, 3, (byte)host.Length }, 0, 5);
            connect.Write(host, 0, host.Length);
            connect.WriteByte((byte)(uri.Port >> 8));
            connect.WriteByte((byte)uri.Port);
            stream.Write(connect.ToArray(), 0, (int)connect.Length);
            byte[] reply = ReadBytes(4);
            if (reply[1] != 0)
            {
                throw new IOException("The SOCKS proxy could not connect to " + serverName + ", error " + reply[1]);
            }
            ReadBytes(reply[3] == 1 ? 6 : reply[3] == 4 ? 18 : ReadBytes(1)[0] + 2);
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                SslStream ssl = new SslStream(stream, false, delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
                {
                    SubjectInfo = certificate.Subject;
                    return true;
                });
                ssl.AuthenticateAsClient(serverName);
                stream = ssl;
            }
        }

        /// <summary>
        /// Sends the request and reads the status and the headers of the response,
        /// following redirections when they are allowed.
        /// </summary>
        public bool SocksWebRequest()
        {
            for (int redirects = 0; ; redirects++)
            {
                byte[] body = request == null ? new byte[0] : Encoding.UTF8.GetBytes(request);
                string head = method + " " + objectName + " HTTP/1.0\r\nHost: " + serverName + "\r\n" + requestHeaders
                    + (request == null ? "" : "Content-Length: " + body.Length + "\r\n") + "\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(body, 0, body.Length);

                string[] lines = ReadHead().Split(new string[] { "\r\n" }, StringSplitOptions.None);
                status = lines[0].Split(' ')[1];
                responseHeaders = string.Join("\n", lines, 1, lines.Length - 1);
                string location = Header("Location");
                string length = Header("Content-Length");
                ContentLength = length == null ? 0 : long.Parse(length);
                if (!allowAutoRedirect || location == null || !status.StartsWith("3") || redirects == MAX_REDIRECTS)
                {
                    return true;
                }
                CloseInternetHandles();
                Uri next = new Uri(new Uri(url), location);
                url = next.AbsoluteUri;
                serverName = next.Host;
                objectName = next.PathAndQuery;
                SocksWebConnect();
            }
        }

        public string ResponseStatus()
        {
            return status;
        }

        public void SocksWebResponse()
        {
            SocksWebResponse(null);
        }

        /// <summary>
        /// Reads the body of the response into the local path.
        /// </summary>
        public void SocksWebResponse(socksDownloadingDelegate downloading)
        {
            progress = 0;
            using (FileStream file = new FileStream(localPath, FileMode.Create))
            {
                byte[] buffer = new byte[blockSize];
                int read;
                while (!cancel && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    file.Write(buffer, 0, read);
                    progress += read;
                    if (downloading != null)
                    {
                        downloading(progress);
                    }
                }
            }
            CloseInternetHandles();
        }

        /// <summary>
        /// The bytes of the body read so far.
        /// </summary>
        public long Progress()
        {
            return progress;
        }

        public void Cancel()
        {
            cancel = true;
        }

        public void CloseInternetHandles()
        {
            if (client != null)
            {
                stream.Close();
                client.Close();
                client = null;
            }
        }

        private string Header(string name)
        {
            foreach (string line in responseHeaders.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && string.Compare(line.Substring(0, colon).Trim(), name, true) == 0)
                {
                    return line.Substring(colon + 1).Trim();
                }
            }
            return null;
        }

        private string ReadHead()
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("The connection closed before the end of the response headers");
                }
                head.Append((char)b);
            }
            return head.ToString(0, head.Length - 4);
        }

        private byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(bytes, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("The SOCKS proxy closed the connection");
                }
                read += n;
            }
            return bytes;
        }
    }
}
