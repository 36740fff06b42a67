/*
 * Client end of a named pipe that exchanges one text line per message. Connect must run before
 * Write or Read, because it creates the reader and writer.
 */
using System.IO;
using System.IO.Pipes;
using Tvsu.Service.Common.InterProcessComm;

namespace Tvsu.Service.Common.NamedPipes
{
  /// <summary>
  /// Client end of the named pipe served by suservice; one line is one message.
  /// </summary>
  public class ClientPipeConnection : IInterProcessConnection
  {
    private NamedPipeClientStream pipe;
    private StreamReader reader;
    private StreamWriter writer;

    public ClientPipeConnection(string pipeName, string server)
    {
      pipe = new NamedPipeClientStream(server, pipeName, PipeDirection.InOut);
    }

    public void Connect()
    {
      pipe.Connect();
      reader = new StreamReader(pipe);
      writer = new StreamWriter(pipe);
      // Flushing each line sends it at once, so the server can read it without waiting for a full
      // buffer.
      writer.AutoFlush = true;
    }

    public void Write(string text)
    {
      writer.WriteLine(text);
    }

    public string Read()
    {
      // Returns null once the server has closed its end.
      return reader.ReadLine();
    }

    public void Close()
    {
      pipe.Close();
    }

    public void Dispose()
    {
      pipe.Dispose();
    }
  }
}
