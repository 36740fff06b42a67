using System;

namespace Tvsu.Service.Common.InterProcessComm
{
  /// <summary>
  /// A connection between the client (TvsuCommandLauncher) and suservice:
  /// the client writes a command line and reads back its return code.
  /// </summary>
  public interface IInterProcessConnection : IDisposable
  {
    /// <summary>
    /// Connect must come first; each Write of a command line is answered by one Read of its return
    /// code.
    /// </summary>
    void Connect();
    void Write(string text);
    string Read();
    void Close();
  }
}
