/*
 * Copies one file from a repository to a local temp path in blocks, or hands the transfer to a
 * remote connector when the repository is an already connected "\\" share. StartDownload picks the
 * route from static UNCAuthenticator flags. GeneralDownload runs Init, which skips a local copy
 * whose CRC matches, reconnects the repository when its directory is missing, checks the source
 * exists and reads the configured block size. It then resumes at fileInfo.DownloadSize in both
 * files and reports the running byte count to the delegate after each block. Cancel and the
 * running download share the cancel flag and state fields, and every step polls the flag through
 * IsCancel.
 */
using System;
using System.IO;
using Telrevex.FileDownloader;
using Telrevex.UNC_Authenticator;
using Tvsu.Environment;
using Telrevex.Util;
using UNCRemoting;

namespace Tvsu.FileDownloader
{
	public class LocalDownload : IFileDownloadBase
	{
		/// <summary>
		/// Shared environment settings; Init reads LocalRepositoryBlockSize from here.
		/// </summary>
		protected static EnvironmentManager em = EnvironmentManager.Instance;

        /** Set the file's logger to the default as provided by TvsuLogger */
        private Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;
		public Tvsu.Util.Log.TvsuLogger Logger{
			get{return this.logger;}
			set{this.logger = value;}
		}
        
		/// <summary>
		/// Bytes read per loop step. The default is 8192, and Init replaces it with any positive
		/// configured value, so "65536" makes each read up to 65536 bytes.
		/// </summary>
		private int blockSize = 8192;
		public int BlockSize{
			get{return this.blockSize;} 
			set{this.blockSize = value;}
		}
		/// <summary>
		/// Static, so the handler from the most recent constructor call is the one Init uses in
		/// every instance.
		/// </summary>
		private static IUncAuthenticator unc = null;
		/// <summary>
		/// Set by Cancel and cleared at the start of each download, then polled between steps.
		/// </summary>
		private bool cancel;
		/// <summary>
		/// IDLE except while a download method runs; Cancel only acts in DOWNLOADING, so a call
		/// before start or after the end does nothing.
		/// </summary>
		private DOWNLOADING_STATES downloadingstates;

		public LocalDownload(IUncAuthenticator uncHandler)
		{			
			downloadingstates = DOWNLOADING_STATES.IDLE;			
			unc = uncHandler;
		}

		/// <summary>
		/// Requests a stop; the running download notices it at its next IsCancel check and marks
		/// the info as Cancel.
		/// </summary>
		public void Cancel()
		{
			if (downloadingstates == DOWNLOADING_STATES.DOWNLOADING)
			{
				lock(this)
				{
					cancel = true;
				}
			}
		}


		/// <summary>
		/// Returns quietly when the local copy already matches, leaving AlreadyDownloaded for the
		/// caller to see; other failures are logged and rethrown.
		/// </summary>
		private void Init(FileDownloadInfo fileInfo,downloadingDelegate downDelegate)
		{
			try
			{	
				if (IsAlreadyDownload(fileInfo))
					return;		

				// Defaults the repository to the grandparent of ServerPath, e.g. "X\Y\Z\f.bin"
				// gives "X\Y\Z" then "X\Y"; a non-empty RepositoryLocation overrides it.
				string repLocation = Path.GetDirectoryName(fileInfo.Bean.ServerPath);
				repLocation= Path.GetDirectoryName(repLocation);		
				if (fileInfo.Bean.RepositoryLocation != string.Empty) 
					repLocation = fileInfo.Bean.RepositoryLocation;

				// Reconnects only when the directory cannot be seen: disconnect, then connect. On
				// failure the status becomes NotFoundAlready, the current size is reported, and a
				// ConnectException is thrown.
				if (!Directory.Exists(repLocation))
				{
					try
					{
						if (unc != null) 
						{
							unc.Disconnect();
							this.logger.Info("Starting to connect to: " + repLocation);
							unc.Connect(repLocation);
						}					
					}
					catch (Exception)
					{				
						this.logger.Info("Failed to connect to Repository: " + repLocation);
						fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
						if((downDelegate!=null)&&(!cancel))
						{
							downDelegate(fileInfo.DownloadSize);
						}               
						throw new ConnectException("Failed to connect to Local Repository.");
					}	
				}
				// A missing source gets the same NotFoundAlready status, which the catch in
				// GeneralDownload keeps instead of turning it into Failed.
				if (!File.Exists(fileInfo.Bean.ServerPath))
				{
					fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
					if((downDelegate!=null)&&(!cancel))
					{
						downDelegate(fileInfo.DownloadSize);
					}    	
	
					this.logger.Info("Failed to find the file from server: " + fileInfo.Bean.ServerPath);
					throw new Exception("the file does not exist int the server path");    				        			
				}
				// Begin runs before the cancel check; the matching End is in GeneralDownload's
				// finally.
				fileInfo.Begin();
				if (IsCancel(fileInfo))
					return;
				// Int32.Parse throws on non-numeric text, which the catch below logs and rethrows;
				// zero or a negative value keeps the current size.
				if ((em.LocalRepositoryBlockSize !=null) 
					&& (em.LocalRepositoryBlockSize != string.Empty))
				{
					int size = Int32.Parse(em.LocalRepositoryBlockSize);
					if (size > 0) 
						this.BlockSize = size;
				}
			}
			catch (Exception ex)
			{
				this.logger.Info("some error were found in LocalDownload.Init function", ex);
				throw ex;
			}
		}

		private bool IsCancel(FileDownloadInfo fileInfo)
		{
			if (this.cancel)
			{
				fileInfo.DlStatus = FileDownloadStatus.Cancel;
				return true;
			} 
			return false;
		}

		/// <summary>
		/// Without an expected CRC nothing is checked. An existing local file whose CRC matches
		/// case-insensitively marks both statuses AlreadyDownloaded; otherwise the file is deleted
		/// so a fresh copy replaces it.
		/// </summary>
		private void CacheFiles(FileDownloadInfo info)
		{
			if (info.Bean.CRC == null || info.Bean.CRC == "") return;
			if (File.Exists(info.Bean.LocalPath))
			{
				string crc = CrcGenerator.GetCrc(info.Bean.LocalPath);
				if (StringUtilities.Compare(info.Bean.CRC,crc, true))
				{
					info.Bean.Status = Telrevex.FileDownloader.DownloadStatus.AlreadyDownloaded;
					info.DlStatus = FileDownloadStatus.AlreadyDownloaded;
				}
				else 
				{
					File.Delete(info.Bean.LocalPath);
				}
			}
		}

		/// <summary>
		/// Calls CacheFiles, so it can delete a mismatching local file as a side effect.
		/// </summary>
		private bool IsAlreadyDownload(FileDownloadInfo fileInfo)
		{
			CacheFiles(fileInfo);
			if (fileInfo.DlStatus == FileDownloadStatus.AlreadyDownloaded)
				return true;
			return false;
		}

		private void GeneralDownload(FileDownloadInfo fileInfo,downloadingDelegate downDelegate)
		{
			FileStream destStream = null,
				sourceStream = null;
			BinaryWriter destBinaryWriter = null;
			BinaryReader sourceBinaryReader = null;
			try
			{
				// Clears cancel and enters DOWNLOADING before Init, so a Cancel during Init
				// already counts.
				lock(this)
				{
					cancel = false;
					downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
				}
				this.Init(fileInfo,downDelegate);
				// Checked again because Init returns silently on a match; this path reports the
				// size and returns without DownLoadFinished.
				if (IsAlreadyDownload(fileInfo))
				{
					if((downDelegate!=null)&&(!cancel))
					{
						downDelegate(fileInfo.DownloadSize);
					}    	
					return;
				}

				if (IsCancel(fileInfo))
					return;   

				// Reports bytes already held from an earlier partial run before resuming.
				if ((downDelegate!=null)&&(fileInfo.DownloadSize>0)&&(!cancel))
					downDelegate(fileInfo.DownloadSize);
			
				sourceStream   = new 
					FileStream(fileInfo.Bean.ServerPath,FileMode.Open,FileAccess.Read);		

				// Source and temp file are both positioned at DownloadSize. With DownloadSize
				// 16384 and block 8192, copying resumes at the third block, and OpenOrCreate keeps
				// the earlier bytes.
				sourceStream.Seek(fileInfo.DownloadSize,SeekOrigin.Begin);
				sourceBinaryReader= new BinaryReader(sourceStream);

				if (IsCancel(fileInfo))
					return;  
			
				destStream = new FileStream(fileInfo.TempFilePath,FileMode.OpenOrCreate, FileAccess.Write);
				destStream.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
				destBinaryWriter = new BinaryWriter(destStream);

				
				if (IsCancel(fileInfo))
					return;  

				byte[] buffer = sourceBinaryReader.ReadBytes(this.BlockSize);				

				if (IsCancel(fileInfo))
					return; 


				// ReadBytes returns an empty array at end of stream, which ends the loop; the last
				// block may be shorter than BlockSize.
				while ( (buffer.Length>0) )
				{									
					if (IsCancel(fileInfo))
						return; 
				
					destBinaryWriter.Write(buffer);
					fileInfo.DownloadSize+= buffer.Length;
					if((downDelegate!=null)&&(!cancel))
					{
						downDelegate(fileInfo.DownloadSize);
					}    			
					if (IsCancel(fileInfo))
						return; 
					buffer = sourceBinaryReader.ReadBytes(this.BlockSize);
					if (IsCancel(fileInfo))
						return; 
				}				
				
				// Reached only after the whole source is copied; a cancelled return leaves the
				// status as Cancel.
				fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
			}
			catch (Exception ex)
			{
				// Keeps NotFoundAlready from Init, turns any other error into Failed, and
				// rethrows.
				if (fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
				{
					this.logger.Info("the file did not download, some error were found", ex);
					fileInfo.DlStatus = FileDownloadStatus.Failed;
				}
				throw ex;
			}
			finally
			{
				// Runs on early returns too: readers, writers and streams close, End is called,
				// and the state goes back to IDLE.
				if (destBinaryWriter !=null)
					destBinaryWriter.Close();

				if (sourceStream!=null)			
					sourceStream.Close();									

				if (destStream!=null)			
					destStream.Close();									

				if (sourceBinaryReader!=null)			
					sourceBinaryReader.Close();									

				if (fileInfo!=null)
					fileInfo.End();

				lock(this)
				{
					downloadingstates = DOWNLOADING_STATES.IDLE;
				}
			}

		}


		/// <summary>
		/// Sends DownloadBean to the connector and reads its result from connector.Current. It then
		/// deletes the block path's info and temp files, copies TempLocalPath over LocalPath after
		/// creating the folder, and removes the temp copy. Progress is reported once with the
		/// connector's size; no streams are opened here.
		/// </summary>
		private void UNCDownload(FileDownloadInfo fileInfo,downloadingDelegate downDelegate)
		{
			FileStream destStream = null,
				sourceStream = null;
			BinaryWriter destBinaryWriter = null;
			BinaryReader sourceBinaryReader = null;
			try
			{
				lock(this)
				{
					cancel = false;
					downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
				}	
				
				if (IsCancel(fileInfo))
					return; 

				if (IsCancel(fileInfo))
					return; 
					
				UNCRemoting.Connector connector=UNCAuthenticator.UNCConnector;
				connector.DoEvent( UNCAction.DownloadBean, fileInfo.Bean);
				UNCRemoting.DownloadStatus dStatus=(UNCRemoting.DownloadStatus)connector.Current;
				File.Delete(fileInfo.InfoFilePath);
				File.Delete(fileInfo.TempFilePath);
				Directory.CreateDirectory(Path.GetDirectoryName(fileInfo.Bean.LocalPath));
				System.IO.File.Copy(fileInfo.Bean.TempLocalPath,fileInfo.Bean.LocalPath, true);
					
				if(File.Exists(fileInfo.Bean.TempLocalPath)) 
					File.Delete(fileInfo.Bean.TempLocalPath);
				
				if (IsCancel(fileInfo))
					return; 
		
				if((downDelegate!=null)&&(!cancel))
				{
					downDelegate(dStatus.DownloadSize);
				}    			

				if (IsCancel(fileInfo))
					return; 
				
				fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
			}
			catch (Exception ex)
			{
				if (fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
				{
					this.logger.Info("the file did not download, some error were found", ex);
					fileInfo.DlStatus = FileDownloadStatus.Failed;
				}
				throw ex;
			}
			finally
			{	
				if (destBinaryWriter !=null)
					destBinaryWriter.Close();

				if (sourceStream!=null)			
					sourceStream.Close();						

				if (destStream!=null)			
					destStream.Close();									

				if (sourceBinaryReader!=null)			
					sourceBinaryReader.Close();									

				if (fileInfo!=null)
					fileInfo.End();

				lock(this)
				{
					downloadingstates = DOWNLOADING_STATES.IDLE;
				}
			}

		}

		/// <summary>
		/// starting to download
		/// </summary>
		/// <param name="fileInfo">FileDownloadInfo</param>
		/// <param name="downDelegate">downloading delegate</param>
		public void StartDownload(FileDownloadInfo fileInfo,downloadingDelegate downDelegate)
		{			
			// UNCDownload is used only when RepositoryLocation starts with "\\" and
			// ConnectStatusTable holds true for it; every other case uses GeneralDownload.
			// ConnectFromMapDrv is always set to false here.
			if (fileInfo.Bean.RepositoryLocation.StartsWith(@"\\"))
			{				
				bool isConnect =false;
				if (UNCAuthenticator.ConnectStatusTable != null && UNCAuthenticator.ConnectStatusTable.Count > 0)
				{
                    isConnect = (bool)UNCAuthenticator.ConnectStatusTable[fileInfo.Bean.RepositoryLocation];
				} 
                					           
				if (isConnect == true)
				{
					UNCAuthenticator.ConnectFromConnector = true;
					UNCAuthenticator.ConnectFromMapDrv = false;
				}
				else
				{
					UNCAuthenticator.ConnectFromConnector = false;
					UNCAuthenticator.ConnectFromMapDrv = false;
				}

			}
			else
			{
				UNCAuthenticator.ConnectFromConnector = false;
				UNCAuthenticator.ConnectFromMapDrv = false;
			}

			if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
			{
				UNCDownload(fileInfo, downDelegate);
			}
			else
			{
				GeneralDownload(fileInfo, downDelegate);
			}

			// Logs after the download returns and is skipped when it throws.
			this.logger.Logger.Log(Telrevex.Util.Log.Level.Fine,
				"download file: " +fileInfo.Bean.ServerPath + "connectFromConnector: " +
				UNCAuthenticator.ConnectFromConnector.ToString() + "connectFromMapDrv: " +
				UNCAuthenticator.ConnectFromMapDrv.ToString() );
		}
		
	}
	
}
