using System;
using System.Collections;

namespace Telrevex.FileDownloader
{
    /// <summary>
    /// Sorts FileToDownloadBeans by their server path in reverse order, ignoring case,
    /// so that the files of one repository folder are copied one after the other.
    /// </summary>
    public class ServerPathReverseComparer : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            // Arguments are passed as (y, x), so the order is descending. Any item that is not a
            // FileToDownloadBean throws InvalidCastException.
            return new CaseInsensitiveComparer().Compare(((FileToDownloadBean)y).ServerPath, ((FileToDownloadBean)x).ServerPath);
        }
    }
}
