/*
 * Downloads one file through a Socks proxy by loading a SocksConnector with the URL, proxy,
 * method, redirect, block size, certificate names, local path and request headers, then
 * connecting, sending the request, checking the server certificate, reading the status and headers
 * and, when allowed, writing the body. The beans, headers and options must be set before
 * StartDownload. Status, headers and byte count are only filled by it. Progress from the connector
 * passes through Downloading, which stores the byte count and forwards it to the delegate.
 */
using System;
using System.Collections;
using Telrevex.Util.Log;
using Telrevex.ConnectionSettings;
using SocksSSLConnector;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Implementation of the IFileDownloader Interface for 
	/// doing downloads through a Socks proxy (with SocksSSLConnector)
	/// </summary>
	public class SocksFileDownloader : DownloadReporter, IFileDownloader
	{
		private const string HEAD_METHOD = "HEAD";

		private ILogger logger;
		private int responseStatus;
		private long downloadedBytes;
		private int blockSize = 4096;
		private bool allowAutoRedirect = true;
		private ConnectionSettingsBean connectionBean;
		private FileToDownloadBean fileBean;
		private string method;
		private Hashtable requestHeaders = new Hashtable();
		private Hashtable responseHeaders = new Hashtable();
		private string[] certificates;
		private bool writeErrorStream = true;
		private SocksConnector socksConnector = new SocksConnector();

		public SocksFileDownloader()
		{
		}

		/// <summary>
		/// Starts the downloading of the file.
		/// </summary>
		public void StartDownload()
		{
			// Both beans must be set first; a missing path stops here, before the connector is
			// touched.
			if(fileBean == null || fileBean.ServerPath == null || fileBean.LocalPath == null)
			{
				Logger.Log(Level.Severe, "The FileToDownloadBean instance is null or does not contains a Server Path or a Local Path");
				throw new NullReferenceException("No server path or local path specified");
			}
			// Only a SOCK connection type is accepted by this downloader.
			if(connectionBean == null || connectionBean.ConnectionType != CONNECTION_TYPE.SOCK)
			{
				Logger.Log(Level.Severe, "Unexpected error, you should have a Socks proxy configuration when using a SocksFileDownloader instance.");
				throw new ConnectException("Can't use this implementation to connect without a Socks proxy");
			}
			Uri uri = new Uri(fileBean.ServerPath);
			Logger.Log(Level.Info, "Uri to download-> " + fileBean.ServerPath + " through the Socks proxy " + connectionBean.HostAddress + ":" + connectionBean.HostPort);
			socksConnector.url = fileBean.ServerPath;
			socksConnector.ProxyName(string.Format("socks={0}:{1}", connectionBean.HostAddress, connectionBean.HostPort));
			socksConnector.ServerName(uri.Host);
			socksConnector.ObjectName(uri.PathAndQuery);
			socksConnector.Method(method);
			socksConnector.AllowAutoRedirect(allowAutoRedirect);
			socksConnector.BlockSize(blockSize);
			socksConnector.Certificates(certificates);
			socksConnector.LocalPath(fileBean.LocalPath.Replace("\\", "/"));
			foreach(DictionaryEntry header in requestHeaders)
			{
				socksConnector.AddRequestHeaders(header.Key + ": " + header.Value + "\n\r");
			}

			// Connect must come before the request; the status, headers and SubjectInfo are read
			// only after the request.
			socksConnector.SocksWebConnect();
			socksConnector.SocksWebRequest();
			// The certificate is checked only when names are configured and the scheme is https;
			// the handles are closed before throwing.
			if(certificates != null && uri.Scheme == Uri.UriSchemeHttps && !ValidCertificate(socksConnector.SubjectInfo))
			{
				socksConnector.CloseInternetHandles();
				throw new CertificateValidationException("Invalidate Certificates recieved from the server: " + socksConnector.SubjectInfo);
			}
			responseStatus = int.Parse(socksConnector.ResponseStatus());
			// Each line is split at its first colon, so "Content-Length: 512" stores "512" under
			// "Content-Length". Lines with no colon, or one at the start, are skipped, and a
			// repeated header keeps its last value.
			foreach(string line in socksConnector.responseHeaders.Split('\n'))
			{
				int index = line.IndexOf(":");
				if(index > 0)
				{
					responseHeaders[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
				}
			}
			// HEAD never reads a body; when WriteResponseErrorStream is false, only a 2xx response
			// body is written.
			if(method != HEAD_METHOD && (writeErrorStream || (responseStatus >= 200 && responseStatus < 300)))
			{
				socksConnector.SocksWebResponse(new socksDownloadingDelegate(Downloading));
			}
			socksConnector.CloseInternetHandles();
			Logger.Log(Level.Info, "Download for: " + fileBean.ServerPath + " finished with status code: " + responseStatus);
		}

		private void Downloading(long size)
		{
			downloadedBytes = size;
			ReturnDownloadedSize(size);
		}

		private bool ValidCertificate(string subject)
		{
			// True when any comma-separated part of the subject equals "CN=" plus a configured
			// name, ignoring case: subject "CN=Host, O=Org" matches the name "host".
			foreach(string certificate in certificates)
			{
				foreach(string name in subject.Split(','))
				{
					if(string.Compare(name.Trim(), "CN=" + certificate, true) == 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		public void CancelDownload()
		{
			socksConnector.Cancel();
		}

		public void AddHeader(string header, string val)
		{
			// Hashtable.Add throws ArgumentException when the same header name is added twice.
			requestHeaders.Add(header, val);
		}

		public string GetHeader(string header)
		{
			// Null when the server sent no such header or before StartDownload has run.
			return (string)responseHeaders[header];
		}

		public void SetDownloadDelegate(downloadingDelegate downDelegate)
		{
			this.downDelegate = downDelegate;
		}

		public bool AllowRedirect
		{
			get{return allowAutoRedirect;}
			set{allowAutoRedirect = value;}
		}

		public int ResponseStatus
		{
			get{return responseStatus;}
		}

		public ConnectionSettingsBean connectionSettingsBean
		{
			set{connectionBean = value;}
		}

		public FileToDownloadBean fileToDownloadBean
		{
			set{fileBean = value;}
		}

		public string Method
		{
			get{return method;}
			set{method = value;}
		}

		public long DownloadedBytes
		{
			get{return downloadedBytes;}
		}

		public string[] Certificates
		{
			get{return certificates;}
			set{certificates = value;}
		}

		public int BlockSize
		{
			get{return blockSize;}
			set{blockSize = value;}
		}

		public ILogger Logger
		{
			get{return logger;}
			set{logger = value;}
		}

		public bool WriteResponseErrorStream
		{
			set{writeErrorStream = value;}
		}
	}
}
