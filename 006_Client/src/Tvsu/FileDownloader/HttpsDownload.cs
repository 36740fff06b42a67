/*
 * Downloads one file over HTTP/HTTPS with HttpWebRequest, resuming from a partial temp file where
 * the server allows it. StartDownload runs a retry loop around doDownloadByHttps. Each attempt
 * calls Init, which builds a fresh request with its proxy, certificates, headers, method and
 * config-driven retry and block settings, then requests bytes from fileInfo.DownloadSize onward,
 * and writeToFile appends the body. Cancellation is a shared cancel flag, set by Cancel under lock
 * and polled through IsCancel between steps. The last response stays in webResponse, so
 * GetResponseHeader can read it after a download.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Threading;

using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.Util;

namespace Tvsu.FileDownloader
{
	public class HttpsDownload:NetWorkDownloadBase,IFileDownloadBase
	{
		/// <summary>
		/// Replaced on every Init call, so each retry attempt sends a new request.
		/// </summary>
		private HttpWebRequest webRequest;
		/// <summary>
		/// Kept after the attempt ends so GetResponseHeader can read it; it is null until the first
		/// response arrives.
		/// </summary>
		private HttpWebResponse webResponse;
		
		/// <summary>
		/// Guarded by lock(this); Cancel only raises the flag while this is DOWNLOADING.
		/// </summary>
		private DOWNLOADING_STATES downloadingstates;

        public HttpsDownload(ConnectionSettingsBean hConnectBean)
		{
			downloadingstates = DOWNLOADING_STATES.IDLE;
            connectionBean = hConnectBean;
		}
		
		/// <summary>
		/// Accept, Content-Type, Content-Length and User-Agent go through the request's properties
		/// because HttpWebRequest rejects them in Headers.Add. Every other key is added as a raw
		/// header. A header that fails, for example a non-numeric Content-Length, is logged and
		/// skipped, and the remaining entries are still applied.
		/// </summary>
		private void setRequestHeaders()
		{
			if(requestHeaders!=null)
			{
				IDictionaryEnumerator entries = requestHeaders.GetEnumerator();
				while(entries.MoveNext())
				{
					string key, value;
					key = (string)entries.Entry.Key;
					value = (string)entries.Entry.Value;
					
					try
					{
						switch (key)
						{
							case ACCEPT:
								webRequest.Accept = value;
								break;
							case CONTENT_TYPE:
								webRequest.ContentType = value;
								break;
							case CONTENT_LENGTH:
								// The value is parsed as Int32, so a length above Int32.MaxValue
								// fails here and that header is skipped.
								webRequest.ContentLength = (long)Int32.Parse(value);
								break;
							case USER_AGENT:
								webRequest.UserAgent = value;
								break;
							default:
								webRequest.Headers.Add((string)entries.Entry.Key, (string)entries.Entry.Value);
								break;
						}
					}
					catch(Exception e)
					{
						logger.Info("An error ocurred while setting the header: "+key,e);
					}
				}
			}
        }

        /// <summary>
        /// Returns null when no response has been received yet.
        /// </summary>
        public string GetResponseHeader(string header)
        {
            if (webResponse != null)
            {
                return webResponse.Headers[header];
            }
            return null;
        }
		
		/// <summary>
		/// DIRECT gives null, which Init turns into an empty proxy so no system proxy is used. SOCK
		/// throws, because SOCKS is handled by SocksDownload. Any other type needs HostAddress.
		/// Port 0 means the address-only WebProxy constructor is used. When authentication is on, a
		/// User is required and a null password becomes an empty string.
		/// </summary>
		private WebProxy GetProxy(ConnectionSettingsBean connBean)
		{
			WebProxy wpy = null;
			NetworkCredential credential = null;

			if(connBean.ConnectionType == CONNECTION_TYPE.DIRECT)
            {
				logger.Info("Connection type set to DIRECT in ConnectionSettingsBean");
				return null;
            }
			else if (connBean.ConnectionType == CONNECTION_TYPE.SOCK)
            {
				Logger.Info("Unexpected error, you shouldn't have a Socks proxy configuration when using a DirectFileDownloader instance.");
				throw new ConnectException("Can't use this implementation to connect with a Socks proxy");
			}
			
			if (connBean.HostAddress != null)
            {
				logger.Info("The proxy server is-> "+connBean.HostAddress);

				if (connBean.HostPort != 0)
                {									
					logger.Info("The host port is-> "+connBean.HostPort);
					wpy = new WebProxy(connBean.HostAddress, connBean.HostPort);
				}
				else
                {					
					wpy = new WebProxy(connBean.HostAddress);
				}
								
				
				if (connBean.NeedsAuthentication)
                {
					logger.Info("The proxy server requires authentication");
					if (connBean.User != null)
                    {
						if (connBean.Password != null)
                        {
							logger.Info("Password set to connect to the proxy server");
							credential = connBean.NetworkCredential(connBean.User, connBean.Password);
						}
						else
                        {
							logger.Info("No password set to connect to the proxy server");
							credential = connBean.NetworkCredential(connBean.User, "");
						}
						wpy.Credentials = credential;
					}
					else
                    {
						logger.Info("Authentication required but not User was provided");
						throw new ConnectException("Authentication required but not User was provided");
					}
				}
				
			}
			else
            {
				logger.Info("The connection type was to a proxy server but not HostAddress was provided");
				throw new ConnectException("The connection type was to a proxy server but not HostAddress was provided");
			}
			
			return wpy;

		}
		
		/// <summary>
		/// ServicePointManager is process-wide, so the policy and the TLS 1.2 setting affect every
		/// request in the process. They are only replaced when the configured certificates differ
		/// from those CertificateValidator already holds. Errors are logged and the download goes
		/// on with the policy already in place.
		/// </summary>
		private void SetCertificates()
		{
			bool equals = true;

			if(Certificates != null)
			{
				try
				{
					equals = CertificateValidator.Equals(this.Certificates);

					if (!equals)
					{
						Logger.Info("Setting certificates...");
						CertificateValidator.certificates = this.Certificates;
						global::System.Net.ServicePointManager.CertificatePolicy = new CertificateValidator();
						global::System.Net.ServicePointManager.SecurityProtocol = global::System.Net.SecurityProtocolType.Tls12;
					}
				}
				catch(Exception e)
				{
					Logger.Info("An error ocurred while setting the digital certificates for this download", e);
				}
			}
		}
		
		/// <summary>
		/// Has no effect before StartDownload, because StartDownload clears the flag when it
		/// begins.
		/// </summary>
		public void Cancel()
		{
			if(downloadingstates == DOWNLOADING_STATES.DOWNLOADING)
			{
				lock(this)
				{
					cancel = true;
				}
			}
		}

		/// <summary>
		/// Called at the start of every attempt. It returns early, without building a new request,
		/// when the file is already complete or the download is cancelled. Callers therefore repeat
		/// those checks before they touch webRequest.
		/// </summary>
		public void Init(FileDownloadInfo fileInfo)
		{
			try
			{
				fileInfo.Begin();
				//如果已经下载完了，不要再获取服务器消息了。
				if(IsAlreadyDownload(fileInfo))
				{
					return;
				}
				if(IsCancel(fileInfo))
				{
					return;
				}
				
				SetCertificates(); 
				
				if(IsCancel(fileInfo))
				{
					return;
				}
				
				this.webRequest = (HttpWebRequest)WebRequest.Create(fileInfo.Bean.ServerPath);


				//Setting the proxy
				WebProxy proxy = GetProxy(this.connectionBean);
				if(proxy != null)
				{
					webRequest.Proxy = proxy;
				}
				else
				{
					// An empty proxy forces a direct connection instead of the default system
					// proxy.
					webRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();
				}

				
				if(this.userAgent != null && this.userAgent != string.Empty)
				{
					// Going through AddRequestHeader puts the user agent into requestHeaders, so
					// setRequestHeaders applies it together with the other headers.
					AddRequestHeader(USER_AGENT, this.userAgent);
				}
				

				setRequestHeaders();
				if(IsCancel(fileInfo))
				{
					return;
				}

				webRequest.AllowAutoRedirect = this.AllowRedirect;
				webRequest.Method = Method;
				Logger.Severe("Debug Log: Init method:"+method);
				// For HEAD requests keep-alive is turned off.
				if (Method.ToUpper() == NetWorkDownloadBase.HEAD_METHOD)
				{
					webRequest.KeepAlive = false;
					Logger.Severe("Debug Log: Init method here i set keepalive to false:"+fileInfo.Bean.ServerPath);
				}
				// The retry settings are read from configuration on each attempt. They throw if
				// the values are not numeric, and that ends the download as Failed.
				retryLimit = Int32.Parse(NetWorkDownloadBase.em.HTTPSPackageRetryLimit);
				retryWaitTime = Int32.Parse(NetWorkDownloadBase.em.HTTPSPackageRetryWaitTime);

				if(NetWorkDownloadBase.em.HTTPSPackageBlockSize != null && NetWorkDownloadBase.em.HTTPSPackageBlockSize != string.Empty)
				{
					int iBlockSize = Int32.Parse(NetWorkDownloadBase.em.HTTPSPackageBlockSize);
					// Only a positive configured size replaces the current BlockSize; empty, zero
					// or negative values keep it.
					if (iBlockSize > 0) this.BlockSize = iBlockSize;
				}

			}
			catch(Exception ex)
			{
				throw ex;
			}
		}	
		
		/// <summary>
		/// Does nothing when Request is set. The loop makes up to retryLimit+1 attempts. With
		/// retryLimit 2, attempts one and two end in NeedRetryAgain and each sleeps
		/// retryWaitTime*SECOND, and the third sets retry to 3 and marks the file Failed. Any other
		/// status ends the loop after one attempt. The finally block always calls End and resets
		/// the state to IDLE, even on cancel or exception.
		/// </summary>
		public void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			if(this.Request != null)
			{
				return;
			}
			
			lock(this)
			{
				cancel = false;
				downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
			}
			try
			{
				int retry = 0;
				do
				{
					if(IsCancel(fileInfo))
					{
						return;
					}
					doDownloadByHttps(fileInfo, downDelegate);
					if(IsCancel(fileInfo))
					{
						return;
					}
					//如果是失败，但查看是否需要再次尝试连接。
					if (fileInfo.DlStatus == FileDownloadStatus.NeedRetryAgain)
                    {
						//记录重试次数
						retry++;
						if (retry <= retryLimit)
                        {
							Logger.Info("Failed request in attempt #"+(retry-1)+", wait for "+retryWaitTime+" seconds.");
							Thread.Sleep(retryWaitTime*SECOND);
						}
                        else 
						{
							fileInfo.DlStatus = FileDownloadStatus.Failed;
							break;
						}
						if(IsCancel(fileInfo))
						{
							return;
						}
					}//否则
					else {
						break;
					}
				}while (retry <= retryLimit);
			}
			catch(Exception e)
			{
				// Any exception escaping an attempt marks the file Failed before it is rethrown.
				fileInfo.DlStatus = FileDownloadStatus.Failed;
				Logger.Info("An exception ocurred while downloading "+fileInfo.Bean.ServerPath+"\n\tStatus set to FAILED", e);
				throw e;
			}
			finally
			{
				if(fileInfo != null)
				{
					fileInfo.End();
				}
				lock(this)
				{
					downloadingstates = DOWNLOADING_STATES.IDLE;
				}
			}
		}

		/// <summary>
		/// Runs one attempt. It requests the range from DownloadSize to the end. If the server
		/// answers 200 instead of a partial response while DownloadSize is non-zero, the whole body
		/// is coming back. In that case the count is reset to 0, the delegate is told with -999,
		/// and Clear makes writeToFile truncate the temp file. A WebException is logged and
		/// recorded in responseStatus but not rethrown, so StartDownload decides about a retry from
		/// fileInfo.DlStatus.
		/// </summary>
		private void doDownloadByHttps(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			Stream sLocal = null;
			bool Clear = false;
			try
			{
				try
				{
					//取得要下载的文件的下载信息。
					Init(fileInfo);
					//如果已经下载完了，不要再获取服务器消息了。
					if(IsAlreadyDownload(fileInfo))
					{
						if(downDelegate != null)
						{
							// The delegate still gets the full size, so callers see completion
							// without a network request.
							downDelegate(fileInfo.DownloadSize);
						}
						return;
					}
					if(IsCancel(fileInfo))
					{
						return;
					}
					//如果是从断点开始下载
					webRequest.AddRange(fileInfo.DownloadSize);
					// Example: with 5000 bytes already saved, the request asks for bytes 5000
					// onward.
					webResponse = (HttpWebResponse)webRequest.GetResponse(); 
					//如果是从断点开始下载，但服务器返回OK
					if (fileInfo.DownloadSize != 0 && webResponse.StatusCode == HttpStatusCode.OK)
					{
						fileInfo.DownloadSize = 0; //从头开始.

						if (downDelegate != null)
						{
							downDelegate(-999);  //告诉模块 开始重建文件了，交换结束点。
						}

						Clear = true;
					}           

					if (IsCancel(fileInfo))
					{
						return;
					}
					sLocal = webResponse.GetResponseStream();              
					if (IsCancel(fileInfo))
					{
						return;
					}
					if(IsCancel(fileInfo))
					{
						return;
					}
					writeToFile(fileInfo, sLocal, downDelegate, Clear);

					if(IsCancel(fileInfo))
					{
						return;
					}
				}
				catch (WebException webException)
				{
					if (webException.InnerException != null) 
					{                       
						Logger.Severe("Debug Log: doDownloadByHttps InterExcpetion content string:"+webException.InnerException.ToString()+" uri:"+fileInfo.Bean.ServerPath);
						if (webException.InnerException is WebException)
						{
							WebException innerWebException = webException.InnerException as WebException;
							if (innerWebException.Response != null) 
							{
								int StatusCode = (int)((HttpWebResponse)innerWebException.Response).StatusCode;
								Logger.Severe("Debug Log: doDownloadByHttps InterExcpetion is WebExcpetion, StatusCode is:"+StatusCode.ToString());
							} else 
							{
								Logger.Severe("Debug Log: doDownloadByHttps InterExcpetion is WebExcpetion, response is null");
							}
						} else {
							if (webException.InnerException.StackTrace != null) 
							{
								Logger.Severe("Debug Log: doDownloadByHttps InterExcpetion is not WebExcpetion StackTrace: "+webException.InnerException.StackTrace);	
							} else 
							{
								Logger.Severe("Debug Log: doDownloadByHttps InterExcpetion is not WebExcpetion, stack trace is null");
							}
							if (webException.InnerException.Message != null) 
							{
								Logger.Severe("Debug Log: doDownloadByHttps InterExcpetion is not WebExcpetion message: "+webException.InnerException.Message);
							} else 
							{
								Logger.Severe("Debug Log: doDownloadByHttps InterExcpetion is not WebExcpetion, Message is null");
							}
							if (webException.InnerException.Source != null) 
							{
								Logger.Severe("Debug Log: doDownloadByHttps InterExcpetion is not WebExcpetion Source: "+webException.InnerException.Source);
							} else 
							{
								Logger.Severe("Debug Log: InterExcpetion is not WebExcpetion, source is null");
							}
						}
					} else 
					{
						Logger.Severe("Debug Log: doDownloadByHttps InterException is null, uri:"+fileInfo.Bean.ServerPath);
					}
					Logger.Severe("Debug Log doDownloadByHttps webException message:"+webException.Message);
					//处理证书未经过认证的错误。
					if (webException.Status == WebExceptionStatus.TrustFailure)
					{
						// Certificate or secure-channel failures are raised as a distinct
						// exception, which StartDownload turns into Failed without retrying.
						throw new CertificateValidationException("Error at DirectFileDownloader when validating certificates, or a secure channel cannot be established.");
					}
					//如果是dns无法解析错误
					if (webException.Status == WebExceptionStatus.NameResolutionFailure)
					{
						// -1 records a failed DNS lookup, since there is no HTTP status to report.
						responseStatus = -1;
					}
					//处理其余的错误。
					if (webException.Response != null) 
					{
						responseStatus = (int)((HttpWebResponse)webException.Response).StatusCode;
						Logger.Severe("Debug Log server path: "+fileInfo.Bean.ServerPath+" responseStatus:"+responseStatus);

						// The error response is closed here; the finally block only closes the
						// webResponse field.
						webException.Response.Close();

					}
					if (webException.StackTrace != null) {
						Logger.Severe("Debug Log server path: "+fileInfo.Bean.ServerPath+" webException.StackTrace:"+webException.StackTrace);
					}
				}
				catch(ProtocolViolationException e)
				{
					Logger.Info("Protocol Error: "+e.Message, e);
					throw e;
				}
				catch(UriFormatException e)
				{
					Logger.Info("URI Format Error: "+e.Message, e);
					throw e;
				}
				catch(NotSupportedException e)
				{
					Logger.Info("NotSupported Error: "+e.Message, e);
					throw e;
				}
				catch(IOException e)
				{
					Logger.Info("I/O Error: "+e.Message, e);
					throw e;
				}
				catch(Exception e)
				{
					throw e;
				}
			}
			finally
			{
				// Closing happens on every path, including early returns on cancel.
				if(webResponse != null)
				{
					webResponse.Close();
				}
				if(sLocal != null)
				{
					sLocal.Close();
				}
			}
		}
		
		/// <summary>
		/// DestPath is also the key for the ".$tmp.cfg" side file. When Clear is set, the side file
		/// is deleted and the temp file is truncated to zero length, and errors there are ignored.
		/// The stream is then opened without truncation and positioned at DownloadSize, so a
		/// resumed download appends after the bytes already saved. Each block read increases
		/// DownloadSize and reports the running total. After a cancel it returns before
		/// checkHttpsStatus, so the status is not updated.
		/// </summary>
		private void writeToFile(FileDownloadInfo fileInfo, Stream stream, downloadingDelegate downDelegate, bool Clear)
		{
			FileStream fsDest = null;
			string DestPath = fileInfo.TempFilePath.Replace("\\","/");
			try
			{
				if (Clear) 
				{
					try 
					{
						string CfgPath = DestPath.Replace(".$tmp", ".$tmp.cfg");
						System.IO.File.Delete(CfgPath);   //删除配置文件   
						StreamWriter swflag = new StreamWriter(DestPath, false);
						swflag.Close();

					} catch {}
				}
				fsDest = new FileStream(DestPath, FileMode.OpenOrCreate);
				// After a Clear, DownloadSize is already 0, so writing starts at the beginning of
				// the emptied file.
				fsDest.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);

				if(IsCancel(fileInfo))
				{
					return;
				}
				Byte[] array = new Byte[BlockSize];
				int cSize = stream.Read(array, 0, BlockSize);

				if(IsCancel(fileInfo))
				{
					return;
				}
				while(cSize > 0)
				{
					if(IsCancel(fileInfo))
					{
						return;
					}
					fsDest.Write(array, 0, cSize);
					fileInfo.DownloadSize += cSize;
					if (downDelegate != null)
					{
						downDelegate(fileInfo.DownloadSize);
					}
					if(IsCancel(fileInfo))
					{
						return;
					}
					cSize = stream.Read(array, 0, BlockSize);

					if(IsCancel(fileInfo))
					{
						return;
					}

				}
				// Reached only when the stream has been fully read; the final status is recorded
				// and then checked against fileInfo.
				responseStatus = (int)webResponse.StatusCode;
				checkHttpsStatus(fileInfo);

			}
			catch(Exception e)
			{
				Logger.Info("Exception while reading from the response stream", e);
				throw e;
			}
			finally
			{
				if (fsDest != null)
				{
					fsDest.Close();
				}
			}
		}
	}// End of Calss
}
