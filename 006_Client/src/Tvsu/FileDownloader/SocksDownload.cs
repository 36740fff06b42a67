/*
 * Downloads a file through a SOCKS proxy by driving a SocksConnector, which both talks to the
 * server and writes the temp file itself. Init configures the connector from fileInfo and
 * connectionBean, adds the user agent, connects, and then adds the remaining request headers.
 * doDownloadBySocks sends the request, checks the server certificate subject and status, and then
 * lets the connector stream the body while it reports progress. StartDownload wraps this in the
 * same retry loop as the HTTPS downloader, and Cancel stops both the connector and the shared
 * cancel flag.
 */
using System;
using System.IO;
using System.Collections;
using System.Net;
using System.Threading;
using SocksSSLConnector;
using Telrevex.Util;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Tvsu.FileDownloader;


namespace Tvsu.FileDownloader
{
	public class SocksDownload:NetWorkDownloadBase,IFileDownloadBase
	{
		private DOWNLOADING_STATES downloadingstates;
		
		/// <summary>
		/// One connector for the whole instance, reconfigured by Init on every attempt.
		/// </summary>
		private SocksConnector socksConnector;
		
        public SocksDownload(ConnectionSettingsBean hConnectBean)
		{
			downloadingstates = DOWNLOADING_STATES.IDLE;
			socksConnector = new SocksConnector();
			connectionBean = hConnectBean;
		}
		
		/// <summary>
		/// Each entry becomes a "key: value" line ending in "\n\r". The first exception stops the
		/// remaining entries and is logged.
		/// </summary>
		private void setRequestHeaders()
		{
			string header= "";
			try
			{
				if(requestHeaders != null)
				{
					IDictionaryEnumerator entries = requestHeaders.GetEnumerator();
					while (entries.MoveNext())
					{
						header = entries.Key + ": " + entries.Value + "\n\r";
						socksConnector.AddRequestHeaders(header);
					}
				}
			}
			catch(Exception e)
			{
				logger.Info("Error ocurred formating the header for the WebRequest",e);
			}
		}
		
		/// <summary>
		/// Matches by substring: it returns true if any configured certificate string appears
		/// inside the server's subject text. For example, "CN=host" matches "CN=host, O=Org". With
		/// an empty list it returns false, and so it does when either value is null, because the
		/// exception is swallowed.
		/// </summary>
		private bool CertificateValidation(string certificate)
		{
			try
			{
				foreach(string cert in this.certificates)
				{
					if( certificate.IndexOf(cert)>=0)
					{
						return true;
					}
				}
			}
			catch{}

			return false;
		}
		
		private void Init(FileDownloadInfo fileInfo)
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
				

				socksConnector.AllowAutoRedirect(allowAutoRedirect);
				string fileDownloadPath =fileInfo.TempFilePath.Replace("\\","/");
				socksConnector.LocalPath(fileDownloadPath);
				Logger.Info(string.Format("Local path = {0}",fileDownloadPath));
				socksConnector.Method(method);
				socksConnector.url = fileInfo.Bean.ServerPath;
				Logger.Info("File to download = "+fileInfo.Bean.ServerPath);
				// The proxy is given as "socks=host:port" built from connectionBean.
				string proxyname = string.Format("socks={0}:{1}",connectionBean.HostAddress, connectionBean.HostPort);
				socksConnector.ProxyName(proxyname);
				Logger.Info("Proxy name = "+proxyname);

				Uri uri = new Uri(fileInfo.Bean.ServerPath);
				socksConnector.ServerName(uri.Host);
				// The server host and path are split out of ServerPath; a malformed URL throws
				// UriFormatException here.
				socksConnector.ObjectName(uri.AbsolutePath);
				socksConnector.BlockSize(this.blockSize);
				socksConnector.Certificates(certificates);

				if(requestString != null)
				{
					socksConnector.Request(requestString);
					logger.Info("Requested headers = "+requestString);
				}
				if(this.userAgent != null && this.userAgent != string.Empty)
				{
					socksConnector.AddRequestHeaders("User-Agent: " + userAgent + "\n\r");
				}
				socksConnector.SocksWebConnect();	//连接。。。
				
				setRequestHeaders();
			}
			catch(Exception ex)
			{
				throw ex;
			}

		}

		/// <summary>
		/// Does nothing when Request is set. Up to retryLimit+1 attempts are made, with the same
		/// counting as the HTTPS loop. Exceptions mark the file Failed and are rethrown, and the
		/// finally block always calls End and resets the state to IDLE.
		/// </summary>
		public void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			if(this.Request != null)
			{
				return;
			}
			
			lock(this)
			{
				downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
			}
			try
			{
				int retry=0;
				do
				{
					if(IsCancel(fileInfo))
					{
						return;
					}
					doDownloadBySocks(fileInfo, downDelegate);
					if(IsCancel(fileInfo))
					{
						return;
					}
					//如果是失败，但查看是否需要再次尝试连接。
					if (fileInfo.DlStatus == FileDownloadStatus.NeedRetryAgain)
					{
						//记录重试次数
						retry++;
						if (retry<=retryLimit)
						{
							Logger.Info("Failed request in attempt #"+(retry-1)+", wait for "+retryWaitTime+" seconds.");
							Thread.Sleep(retryWaitTime*SECOND);
						}
						else
						{
							fileInfo.DlStatus = FileDownloadStatus.Failed ;
							break;
						}
						if(IsCancel(fileInfo))
						{
							return;
						}
					}
					else	//否则
					{
						break;
					}
				}while (retry<=retryLimit);
			}
			catch(Exception e)
			{
				Logger.Info("An exception ocurred while downloading "+fileInfo.Bean.ServerPath+"\n\tStatus set to FAILED", e);
				fileInfo.DlStatus = FileDownloadStatus.Failed ;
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
		/// When SocksWebRequest returns false, the certificate and status checks are skipped and
		/// the download step still runs.
		/// </summary>
		private void doDownloadBySocks(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			try
			{
				Init(fileInfo);
				//如果连接成功
				if (socksConnector.SocksWebRequest())
				{
					//证书检查 判断证书是否正确。
					Logger.Info(string.Format("Subject info {0}",socksConnector.SubjectInfo));
					if (!CertificateValidation(socksConnector.SubjectInfo))
					{
						Logger.Info("Invalidate Certificates recieved from the server");
						socksConnector.CloseInternetHandles();
						throw new CertificateValidationException("Invalidate Certificates recieved from the server");
					}
					try
					{
						// A status that cannot be parsed keeps the previous responseStatus.
						responseStatus = int.Parse(socksConnector.ResponseStatus());
					}
					catch(Exception){}
 
					//证书检查后 判断服务器回复的状态
					if(responseStatus < 200 || responseStatus >= 400) 
					{
						socksConnector.CloseInternetHandles();
						Logger.Info(string.Format("WebResponse error. Response status: {0}",responseStatus));
						return;
					}
				}
				try
				{
					//下载过程
					if (fileInfo.DownloadSize != 0)
					{
						string DestPath =fileInfo.TempFilePath.Replace("\\","/");
						fileInfo.DownloadSize = 0; //从头开始.

						if (downDelegate != null)
						{
							downDelegate(-999);  //告诉模块 开始重建文件了，交换结束点。
						}

						try 
						{
							string CfgPath = DestPath.Replace(".$tmp", ".$tmp.cfg");
							File.Delete(CfgPath);   //删除配置文件

							StreamWriter swflag = new StreamWriter(DestPath, false);
							swflag.Close();

						} catch {}
					}

					logger.Info("Download started...");
					if (downDelegate == null)
					{
						socksConnector.SocksWebResponse();
					} else 
					{
						socksConnector.SocksWebResponse(new socksDownloadingDelegate(downDelegate));
					}
					try
					{
						responseStatus = int.Parse(socksConnector.ResponseStatus());
					}
					catch(Exception){}

					if(IsCancel(fileInfo))
					{
						return;
					}
					checkHttpsStatus(fileInfo);
				}
				catch(Exception e)
				{
					logger.Info(e.Message);
					// Failures during the transfer are not rethrown; marking the file Failed ends
					// StartDownload's loop.
					fileInfo.DlStatus = FileDownloadStatus.Failed;
				}
				finally
				{
					// Since DownloadSize was reset to 0 before the transfer, after this line it
					// holds the connector's byte count.
					fileInfo.DownloadSize += socksConnector.Progress();
				}
					           
				
			}
			catch(WebException webException)
			{
				if (webException.Status == WebExceptionStatus.TrustFailure)
				{
					throw new CertificateValidationException("Error at DirectFileDownloader when validating certificates, or a secure channel cannot be established.");
				}
				if (webException.Response != null)
				{
					responseStatus = (int)((HttpWebResponse)webException.Response).StatusCode;
					webException.Response.Close();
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
		
		/// <summary>
		/// Content-Length is added first, from the connector. The raw header text is then split on
		/// '\n', and each line with a colon after its first character becomes a trimmed name and
		/// value. A name that is already present, including one equal to CONTENT_LENGTH, makes
		/// Hashtable.Add throw. The remaining lines are then dropped and only a log entry is
		/// written.
		/// </summary>
		private void getResponseHeaders()
		{
			try
			{
				if (responseHeaders == null)
				{
					responseHeaders = new Hashtable();
				}
				string strFromSocks = socksConnector.responseHeaders;
				responseHeaders.Add(CONTENT_LENGTH,socksConnector.ContentLength);

				char[] chSplit ={'\n'};
				string[] strArray = strFromSocks.Split(chSplit);
				int index;
				foreach (string fragment in strArray)
				{
					index = fragment.IndexOf(":");
					if (index>0)
					{
						responseHeaders.Add(fragment.Substring(0,index).Trim(),fragment.Substring(index+1).Trim());
					}			
				}
			}
			catch(Exception)
			{
				logger.Info("An error ocurred quering server for headers");
			}

		}

		/// <summary>
		/// The connector is told to cancel on every call. The flag is set only while a download is
		/// running, and errors are logged rather than thrown.
		/// </summary>
		public void Cancel()
		{
			try
			{
				if(socksConnector != null)
				{
					logger.Info("Canceling the download ");
					socksConnector.Cancel();
				}

				if(downloadingstates == DOWNLOADING_STATES.DOWNLOADING)
				{
					lock(this)
					{
						cancel = true;
					}
				}
			}
			catch(Exception e)
			{
				logger.Info(e.Message);
			}
		}
		
	}//End of Class
}
