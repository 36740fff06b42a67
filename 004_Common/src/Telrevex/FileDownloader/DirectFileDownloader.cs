using System;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Text;
using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Implementation of the IFileDownloader Interface for 
	/// doing downloads through http/https
	/// </summary>
	public class DirectFileDownloader : DownloadReporter, IFileDownloader
	{
		private const string HEAD_METHOD = "HEAD";
		private const string ACCEPT = "Accept";
		private const string CONTENT_TYPE = "Content-Type";
		private const string CONTENT_LENGTH = "Content-Length";
		private const string USER_AGENT = "User-Agent";
		
		private ILogger logger;
		private int responseStatus;
		private long totalBytes;
		private long downloadedBytes;
		private int blockSize = 4096;
		private bool allowAutoRedirect = true;
		private int maxRedirects = 6;
		/// <summary>
		/// Only CancelDownload writes this and nothing shown sets it back. Once set, StartDownload
		/// on this instance returns early at its next check.
		/// </summary>
		private bool cancel;
		// Connection Settings
		private ConnectionSettingsBean connectionBean;
		private FileToDownloadBean fileBean;
		private string request;
		private string method;
		private HttpWebRequest webRequest;
		private HttpWebResponse webResponse;
		private Hashtable requestHeaders;
		private string[] certificates;
		private bool writeErrorStream = true;

		public DirectFileDownloader()
		{
		}

		/// <summary>
		/// Starts the downloading of the file.
		/// </summary>
		public void StartDownload()
		{
			FileStream outStream = null;
			try
			{
				// validations before doing anything
				if(fileBean == null || fileBean.ServerPath == null)
				{
					Logger.Log(Level.Severe, "The FileToDownloadBean instance is null or does not contains a Server Path");
					throw new NullReferenceException("No server path specified for: " + fileBean.LocalPath);
				}

				if(fileBean.LocalPath == null)
				{
					Logger.Log(Level.Severe, "No directory set in the target(local) system.");
					throw new NullReferenceException("No local path specified for: " + fileBean.ServerPath);
				}

				// If the user pressed cancel, we just return
				if(cancel)
				{
					// Every cancel check returns without an exception. Whatever was written so far
					// stays on disk, and finally closes the streams.
					return;
				}

				//Setup everything 
				if(Logger.IsLoggable(Level.Info))
					Logger.Log(Level.Info, "Uri to download-> " + fileBean.ServerPath);
				// The expected size comes from the bean, not from the response's Content-Length.
				TotalBytes = fileBean.Size;
				SetCertificates();
				//TLS, as the system chooses
				ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

				if(cancel)
				{
					return;
				}
				webRequest = (HttpWebRequest) WebRequest.Create(fileBean.ServerPath);
				// connectionBean must be set. GetProxy throws ConnectException for SOCK or an
				// incomplete proxy bean.
				WebProxy proxy = GetProxy(connectionBean);
				
				if(cancel)
				{
					return;
				}
				if(proxy != null)
				{
					webRequest.Proxy = proxy;
				}
				else
				{
					// An empty proxy forces a direct connection and ignores the system proxy
					// settings, as DIRECT asks.
					webRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();
				}

				// the headers can be modified, so you need to do this after
				// the modifying the WebRequest object.

				SetRequestHeaders();
				
				if(cancel)
				{
					return;
				}
				webRequest.AllowAutoRedirect = AllowRedirect;
				
				// Only change the request if the user specifies a different from the default
				if(method != null)
				{
					webRequest.Method = Method;
				}
				// Method must allow a body (e.g. POST). On GET, GetRequestStream throws, and the
				// catch below turns that into a DownloadException.
				if(Request != null)
				{
					try
					{
						char[] chars = Request.ToCharArray();
						int bytes = System.Text.Encoding.UTF8.GetByteCount(chars, 0, chars.Length);
						// the bytes length fo the request (it's a Post) content.
						webRequest.ContentLength = bytes;
											
						if(cancel)
						{
							return;
						}
						Stream writeStream = webRequest.GetRequestStream();
						if(writeStream.CanWrite)
						{
							byte[] array = System.Text.Encoding.UTF8.GetBytes(Request);
							writeStream.Write(array, 0, array.Length);
						}
						else
						{
							Logger.Log(Level.Severe, "Was not possible to write in the stream for the current request.");
							throw new DownloadException("Was not possible to write in the stream for the current request.");
						}

						if(writeStream != null)
						{
							writeStream.Close();
						}
					}
					catch(IOException ioe)
					{
						Logger.Log(Level.Severe, "IO Exception seting the request: " + request, ioe);
						throw new DownloadException("An error happened while writing the POST content", ioe);
					}
					catch(NotSupportedException nse)
					{
						Logger.Log(Level.Severe, "Not supported operation exception", nse);
						throw new DownloadException("Not supported operation exception", nse);
					}
					catch(Exception e)
					{
						// The DownloadException from the CanWrite branch passes through unchanged;
						// anything else becomes a new DownloadException.
						if(e is DownloadException)
						{
							throw e;
						}
						Logger.Log(Level.Severe, "Unexpected exception setting the request-> " + request, e);
						throw new DownloadException("Exception setting the request content");
					}
				}

				if(Logger.IsLoggable(Level.Info))
					Logger.Log(Level.Fine, "The current download will start in " + downloadedBytes + " bytes.");

				//Used for interrupted/resuming downloads, while the part downloaded is there
				if(cancel)
				{
					return;
				}
				// If the partial file is gone, the download restarts from zero. downloadedBytes
				// only grows inside DownloadFile, so resuming needs the same instance to run
				// again.
				if(!File.Exists(fileBean.LocalPath.Replace("\\", "/")))
				{
					downloadedBytes = 0;
				}
				// Asks for everything from the offset on ("bytes=0-" on a fresh start). The cast
				// means the offset must stay below 2^31 bytes.
				webRequest.AddRange((int) DownloadedBytes);
				webResponse = (HttpWebResponse) webRequest.GetResponse();

				if(cancel)
				{
					return;
				}
				// The stream used to get the information from server
				Stream stream = webResponse.GetResponseStream();

				if(cancel)
				{
					return;
				}
				// HEAD opens no file and outStream stays null. DownloadFile still runs, but a HEAD
				// body reads 0 bytes, so nothing is written.
				if(webRequest.Method != HEAD_METHOD)
				{
					// Setting up the local path for the download
					string localPath = fileBean.LocalPath.Replace("\\", "/");
					Logger.Log(Level.Info, "Local path set to: " + localPath);
					FileInfo fi = new FileInfo(localPath);
					
					if(Logger.IsLoggable(Level.Info))
						Logger.Log(Level.Info, "The folder structure for the current download is: " + fi.Directory);
					
					if(!fi.Directory.Exists)
					{
						if(Logger.IsLoggable(Level.Info))
							Logger.Log(Level.Fine, "The directory structure: " + fi.DirectoryName + ", does not exist, it will be created");
						if(cancel)
						{
							return;
						}
						System.IO.Directory.CreateDirectory(fi.DirectoryName);
						if(Logger.IsLoggable(Level.Info))
							Logger.Log(Level.Fine, "The directory structure: " + fi.DirectoryName + " created successfully");
					}
					// Appends only when resuming and the server answered 206. Any other status
					// means a full body, so the file is truncated and the count restarts. For
					// example, with 1000 bytes on disk, a 206 writes from offset 1000 and a 200
					// rewrites from 0.
					if(downloadedBytes == 0 || !File.Exists(localPath) || webResponse.StatusCode != HttpStatusCode.PartialContent)
					{
						downloadedBytes = 0;
						outStream = new FileStream(localPath, FileMode.Create);
					}
					else
					{
						// OpenOrCreate keeps the existing bytes, and Seek places the write right
						// after the bytes already counted.
						outStream = new FileStream(localPath, FileMode.OpenOrCreate);
						outStream.Seek(downloadedBytes, SeekOrigin.Begin);
					}

				}
				if(cancel)
				{
					return;
				}
				DownloadFile(stream, outStream);
				if(cancel)
				{
					return;
				}
				responseStatus = ((int)webResponse.StatusCode);
				if(Logger.IsLoggable(Level.Info))
					Logger.Log(Level.Info, "Download for: " + fileBean.ServerPath + " finished with status code: " + responseStatus);
				if(outStream != null)
				{
					outStream.Close();
				}
				// Close the stream
				stream.Close();
				webResponse.Close();
				if(cancel)
				{
					return;
				}
			}
			catch(WebException wex)
			{
				if(Logger.IsLoggable(Level.Info))
					Logger.Log(Level.Info, "Error for-> " + fileBean.ServerPath + "\n" + wex.Message, wex);
				// A rejected certificate or failed TLS handshake becomes
				// CertificateValidationException. Other WebExceptions are not rethrown, so callers
				// must read ResponseStatus. Without a response, it keeps its previous value (0 at
				// first).
				if(wex.Status == WebExceptionStatus.TrustFailure)
				{
					throw new CertificateValidationException("Error at DirectFileDownloader when validating certificates, or a secure channel cannot be established.");
				}

				if(wex.Response != null)
				{
					responseStatus = (int) ((HttpWebResponse)wex.Response).StatusCode;
					// The error body, such as a 404 page, replaces the file at LocalPath,
					// including any partial download. Its bytes also add to downloadedBytes.
					if(writeErrorStream)
					{
						Stream stream = null;
						FileStream outStr = null;
						try
						{
							stream = wex.Response.GetResponseStream();
							outStr = new FileStream(fileBean.LocalPath, FileMode.Create);
							if(cancel)
							{
								return;
							}
							DownloadFile(stream, outStr);
				
						}
						catch
						{
							// Failing to save the error body is only logged at Fine.
							Logger.Log(Level.Fine, "Can't read/write the error response stream");
						}
						finally
						{
							if(stream != null)
							{
								stream.Close();
							}
							if(outStr != null)
							{
								outStr.Close();
							}
							if(wex.Response != null)
							{
								wex.Response.Close();
							}
						}
					}
				}
			}
			catch(ProtocolViolationException pve)
			{	
				Logger.Log(Level.Severe, "Protocol Error: " + pve.Message, pve);
				throw pve;
			}
			catch(UriFormatException ufe)
			{
				Logger.Log(Level.Severe, "URI Format Error: " + ufe.Message, ufe);
				throw ufe;
			}
			catch(NotSupportedException nse)
			{	
				Logger.Log(Level.Severe, "Unknown Protocol: " + nse.Message, nse);
				throw nse;
			}
			catch(IOException ioe)
			{
				Logger.Log(Level.Severe, "I/O Error: " + ioe.Message, ioe);
				throw ioe;
			}
			catch(ProxyAuthenticationCanceledException pace)
			{
				Logger.Log(Level.Severe, "The user canceled when autenticating with the proxy.");
				throw pace;
			}
			finally
			{
				// Runs on cancel returns too, so the response and file are always closed.
				if(webResponse != null)
					webResponse.Close();
				if(outStream != null)
				{
					outStream.Close();
				}
			}
		}

		/// <summary>
		/// Allows cancel the current download.
		/// </summary>
		public void CancelDownload()
		{
			cancel = true;
		}

		public void AddHeader(string header, string val)
		{
			if(requestHeaders == null)
			{
				requestHeaders = new Hashtable();
			}
			// Hashtable.Add throws ArgumentException on a repeated name. Names are case-sensitive,
			// so "accept" goes to the default branch of SetRequestHeaders.
			requestHeaders.Add(header, val);
		}

		public string GetHeader(string header)
		{
			// Only set after a successful response; an error response leaves this null or holding
			// an earlier response.
			if(webResponse != null)
			{
				return webResponse.Headers[header];
			}
			return null;
		}

		/// <summary>
		/// Allows you to know whether you are gettin automatic redirects or not
		/// </summary>
		public bool AllowRedirect
		{
			get{return allowAutoRedirect;}
			set{allowAutoRedirect = value;}
		}

		/// <summary>
		/// Ger the status code from the HTTP/S response.
		/// If the response was something different from 200 (see HTTPResponseCodes.cs)
		/// the status code is the response code.
		/// 
		/// e.g. A 404 - FILE NOT FOUND is returned if the file is 
		/// not found in the server.
		/// </summary>
		public int ResponseStatus
		{
			get{return responseStatus;}
		}

		/// <summary>
		/// WARNING: test puropses ONLY
		/// </summary>
		public ConnectionSettingsBean connectionSettingsBean
		{
			// Must be set before StartDownload; GetProxy reads it without a null check.
			set{connectionBean = value;}
		}

		/// <summary>
		/// WARNING: test puropses ONLY
		/// </summary>
		public FileToDownloadBean fileToDownloadBean
		{
			set{fileBean = value;}
		}

		/// <summary>
		/// The Sending payload in a POST request. 
		/// </summary>
		public string Request
		{
			get{return request;}
			set{request = value;}
		}
		
		/// <summary>
		/// Used mainly to send POST requests to the servers
		/// </summary>
		public string Method
		{
			get{return method;}
			set
			{
				method = value;
			}
		}

		/// <summary>
		/// Gets the expected size of the input stream.
		/// </summary>
		public long TotalBytes
		{
			get{return totalBytes;}
			set{totalBytes = value;}
		}

		/// <summary>
		/// Gets the size of the downloaded stream, e.g. the current size of the file being downloaded.
		/// </summary>
		public long DownloadedBytes
		{
			get{return downloadedBytes;}
		}

		/// <summary>
		/// When doing secure downloads.
		/// The certificates set see MimeParser.cs
		/// </summary>
		public string[] Certificates
		{
			get{return certificates;}
			set{certificates = value;}
		}

		/// <summary>
		/// Get/sets the maximum bumber of redirections that we want to support.
		/// By default 6
		/// </summary>
		public int MaxRedirects
		{
			get{return maxRedirects;}
			set{maxRedirects = value;}
		}

		/// <summary>
		/// The number of bytes that shall be read every time.
		/// By default: 4096 bytes (4KB)
		/// </summary>
		public int BlockSize
		{
			get{return blockSize;}
			set{blockSize = value;}
		}

		/// <summary>
		/// Get/sets the logger instance.
		/// </summary>
		public ILogger Logger
		{
			get{return logger;}
			set{logger = value;}
		}

		public bool WriteResponseErrorStream
		{
			set{writeErrorStream = value;}
		}

		/// <summary>
		/// Downloads the file from the response stream to the local location
		/// </summary>
		/// <param name="stream">e.g. a http stream</param>
		/// <param name="fstream">a file stream to write in</param>
		private void DownloadFile(Stream stream, FileStream fstream)
		{
			
			try
			{
				long downloadedSize = 0;
				byte[] buffer = new byte[BlockSize];
				int read = stream.Read(buffer, 0, BlockSize);
				// A Read of 0 ends the stream. downloadedBytes counts the whole file across
				// resumes, while downloadedSize counts only this call. For example, resuming at
				// 1000, after one 4096-byte block they are 5096 and 4096.
				while( read > 0 && !cancel)
				{
					downloadedBytes += read;
					fstream.Write(buffer, 0, read);
					
					// downloadedSize can also be used each time the fstream.Write is called
					downloadedSize +=read;

					ReturnDownloadedSize(downloadedSize);

					read = stream.Read(buffer, 0, BlockSize);
				}
			}
			catch(Exception e)
			{
				// The file is closed before rethrowing; downloadedBytes keeps the count for a
				// later resume.
				if(fstream != null)
				{
					fstream.Close();
				}
				Logger.Log(Level.Severe, "Exception while reading from the response stream", e);
				throw e;
			}
		}

		/// <summary>
		/// Configures the default proxy selection.
		/// </summary>
		/// <param name="connBean"></param>
		private WebProxy GetProxy(ConnectionSettingsBean connBean)
		{
			WebProxy proxy = null;
			NetworkCredential nc = null;

			//direct connection
			if(connBean.ConnectionType == CONNECTION_TYPE.DIRECT)
			{
				logger.Log(Level.Fine, "Connection type set to DIRECT in ConnectionSettingsBean");
				return null;
			}

			// This class only handles HTTP proxies.
			if(connBean.ConnectionType == CONNECTION_TYPE.SOCK)
			{
				Logger.Log(Level.Severe, "Unexpected error, you shouldn't have a Socks proxy configuration when using a DirectFileDownloader instance.");
				throw new ConnectException("Can't use this implementation to connect with a Socks proxy");
			}
			
			//a non-empty proxy address is required.
			if(connBean.HostAddress != null)
			{
				logger.Log(Level.Fine, "The proxy server is-> " + connBean.HostAddress);
				//port
				if(connBean.HostPort != 0)
				{
					logger.Log(Level.Fine, "The host port is-> " + connBean.HostPort);
					proxy = new WebProxy(connBean.HostAddress, connBean.HostPort);
				}
				else
				{
					proxy = new WebProxy(connBean.HostAddress);
				}
				//Authentication (username, password)
				if(connBean.NeedsAuthentication)
				{
					logger.Log(Level.Fine, "The proxy server requires authentication");
					if(connBean.User != null)
					{
						if(connBean.Password != null)
						{
							logger.Log(Level.Finer, "Password set to connect to the proxy server");
							nc = connBean.NetworkCredential(connBean.User , connBean.Password);
						}
						else
						{
							logger.Log(Level.Finer, "No password set to connect to the proxy server");
							// A null password is sent as an empty one.
							nc = connBean.NetworkCredential(connBean.User , "");
						}
						proxy.Credentials = nc;
					}
					else
					{
						logger.Log(Level.Finest, "Authentication required but not User was provided");
						throw new ConnectException("Authentication required but not User was provided");
					}
				}
			}
			else
			{
				logger.Log(Level.Finest, "The connection type was to a proxy server but not HostAddress was provided");
				throw new ConnectException("The connection type was to a proxy server but not HostAddress was provided");
			}
			return proxy;
		}

		private void SetRequest()
		{
			Stream stream = webRequest.GetRequestStream();
			byte[] rqst = System.Text.Encoding.ASCII.GetBytes (request);
			stream.Write (rqst,0,rqst.Length);
			stream.Close ();
		}

		private void SetRequestHeaders()
		{
			if(requestHeaders != null)
			{
				IDictionaryEnumerator enu = requestHeaders.GetEnumerator();
				while(enu.MoveNext())
				{
					string hName = (string)enu.Entry.Key;
					string hVal = (string)enu.Entry.Value;
					try
					{
						switch (hName)
						{
							case ACCEPT:
								webRequest.Accept = hVal;
								break;
							case CONTENT_TYPE:
								webRequest.ContentType = hVal;
								break;
							case CONTENT_LENGTH:
								// A non-numeric value throws here and is only logged. Request,
								// when set, overwrites this length later.
								webRequest.ContentLength = int.Parse(hVal);
								break;
							case USER_AGENT:
								webRequest.UserAgent = hVal;
								break;
							default:
								// HttpWebRequest rejects restricted headers here; the catch logs
								// the error and moves on to the next header.
								webRequest.Headers.Add((string)enu.Entry.Key, (string)enu.Entry.Value);
								break;
						}
					}
					catch(Exception e)
					{						
						logger.Log(Level.Severe, "An error ocurred while setting the header: " + hName, e);
					}
				}
			}
		}

		private void SetCertificates()
		{
			// Only set the new certificate if is a new one
			bool equals = true;
			if(Certificates != null)
			{
				try
				{
					equals = CertificateValidator.Equals(Certificates);
					if(!equals)
					{
						Logger.Log(Level.Fine, "Setting certificates...");
						CertificateValidator.certificates = Certificates;
						// Sets the CertificateValidator as the implementation class to manage
						// SSL certificates (ICertificatePolicy interface)
						ServicePointManager.CertificatePolicy = new CertificateValidator();
					}
				}
				catch(Exception e)
				{
					Logger.Log(Level.Severe, "An error ocurred while setting the digital certificates for this download", e);
				}
			}
		}
		public void SetDownloadDelegate(downloadingDelegate downDelegate)
		{
			this.downDelegate = downDelegate;
		}
	}
}
