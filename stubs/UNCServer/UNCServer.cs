// Stand-in for UNCServer.exe, the product's server that does the file work on repository shares with
// its own credentials (not in this tree). It serves UNCRemoting.Connector at tcp://localhost:20050/Connector,
// performs each action that the clients raise on the path it is handed and sets Connector.Current.
// Off Windows, a UNC path \\host\folder\file (or //host/folder/file) is taken as the local path
// /folder/file, and the paths it returns are given back in the UNC form with the platform's separator.
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using FileToDownloadBean = Telrevex.FileDownloader.FileToDownloadBean;
using UNCRemoting;

namespace UNCServer
{
    class UNCServer
    {
        private const int PORT = 20050;

        static void Main(string[] args)
        {
            BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
            formatter.TypeFilterLevel = TypeFilterLevel.Full;
            ChannelServices.RegisterChannel(new TcpServerChannel("tvsuuncchannel", PORT, formatter), false);
            Connector connector = new Connector();
            connector.UNCEvent += new Connector.UNCEventHandler(OnUNCEvent);
            RemotingServices.Marshal(connector, "Connector");
            Console.WriteLine("UNCServer: tcp://localhost:" + PORT + "/Connector");
            Thread.Sleep(Timeout.Infinite);
        }

        private static void OnUNCEvent(object sender, UNCEventArgs e)
        {
            ((Connector)sender).Current = Perform(e.CurrentAction, e.CurrentEventObject);
        }

        private static GeneralStatus Perform(UNCAction action, object argument)
        {
            FileToDownloadBean bean = argument as FileToDownloadBean;
            string path = bean != null ? bean.ServerPath : (string)argument;
            string local = Local(path);
            GeneralStatus status;
            switch (action)
            {
                case UNCAction.GetSubFolder:
                case UNCAction.GetFilesInFolder:
                    status = new FileOrFolderStatus();
                    break;
                case UNCAction.QueryFile:
                    status = new FileStatus();
                    break;
                case UNCAction.DownloadBean:
                case UNCAction.DownloadFile:
                    status = new DownloadStatus();
                    break;
                default:
                    status = new GeneralStatus();
                    break;
            }
            status.Path = path;
            try
            {
                switch (action)
                {
                    case UNCAction.Connect:
                    case UNCAction.IsFolderExist:
                    case UNCAction.DiskSpaceLeft:
                        status.IsSuccess = Directory.Exists(local);
                        break;
                    case UNCAction.IsFileExist:
                        status.IsSuccess = File.Exists(local);
                        break;
                    case UNCAction.Open:
                        File.OpenRead(local).Close();
                        status.IsSuccess = true;
                        break;
                    case UNCAction.GetSubFolder:
                        ((FileOrFolderStatus)status).Folders = Unc(path, Directory.GetDirectories(local));
                        status.IsSuccess = true;
                        break;
                    case UNCAction.GetFilesInFolder:
                        ((FileOrFolderStatus)status).Files = Unc(path, Directory.GetFiles(local));
                        status.IsSuccess = true;
                        break;
                    case UNCAction.QueryFile:
                        FileInfo info = new FileInfo(local);
                        FileStatus fileStatus = (FileStatus)status;
                        fileStatus.Extension = info.Extension;
                        fileStatus.FileSize = info.Length;
                        fileStatus.FullName = Unc(path, new string[] { info.FullName })[0];
                        fileStatus.FileShortName = info.Name;
                        status.IsSuccess = true;
                        break;
                    case UNCAction.DownloadBean:
                    case UNCAction.DownloadFile:
                        File.Copy(local, bean.TempLocalPath, true);
                        ((DownloadStatus)status).DownloadSize = new FileInfo(local).Length;
                        status.IsSuccess = true;
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("UNCServer: " + action + " " + path + ": " + e.Message);
            }
            Console.WriteLine("UNCServer: " + action + " " + path + ": " + status.IsSuccess);
            return status;
        }

        private static bool OffWindows
        {
            get { return Path.DirectorySeparatorChar != '\\'; }
        }

        private static bool IsUnc(string path)
        {
            return OffWindows && (path.StartsWith(@"\\") || path.StartsWith("//"));
        }

        private static string Local(string path)
        {
            if (!IsUnc(path))
            {
                return path;
            }
            string unix = path.Replace('\\', '/');
            return unix.Substring(unix.IndexOf('/', 2));
        }

        private static string[] Unc(string handed, string[] paths)
        {
            if (IsUnc(handed))
            {
                string unix = handed.Replace('\\', '/');
                string host = unix.Substring(0, unix.IndexOf('/', 2));
                for (int i = 0; i < paths.Length; i++)
                {
                    paths[i] = host + paths[i];
                }
            }
            return paths;
        }
    }
}
