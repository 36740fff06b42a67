/*
 * Writes each line of text, encoded as UTF-8, to several files at once and optionally to standard
 * output. The constructor creates or truncates every named file and holds each one open with no
 * sharing. Close and Dispose close the streams. The finalizer path closes nothing, because streams
 * are closed only when disposing.
 */
using System;
using System.IO;
using System.Text;

namespace Tvsu.Util
{ 
   class MultiWriter : IDisposable
   {  
      public MultiWriter(string[] fileNames, bool outToConsole)
      {
         // An IOException while opening is only printed; streams opened before it stay open and
         // the remaining slots stay null, which WriteLine and Dispose skip.
         try
         {
		     outputToConsole = outToConsole;

             names = (string[])fileNames.Clone();
             streamCount = fileNames.Length;
             streams = new FileStream[streamCount];

			 for (int i = 0; i < streams.Length; i++)
            {
               streams[i] = new FileStream(names[i], System.IO.FileMode.Create, 
				                         System.IO.FileAccess.ReadWrite,
                                         System.IO.FileShare.None);
            }
         }
         catch(IOException e)
         {
		    Console.WriteLine (e.ToString());
         }
      }

	  public void WriteLine(string text) 
	  {         	
		  // The newline is added before encoding, so each call writes one complete line to every
		  // open file.
		  text += System.Environment.NewLine;
		  byte[] b = System.Text.Encoding.UTF8.GetBytes(text);

		  for (int i = 0; i < streams.Length; i++) {
			 if (streams[i] != null)
				streams[i].Write(b, 0, b.Length);
		  }

		  if (outputToConsole) {         
			  Console.SetOut(new StreamWriter(Console.OpenStandardOutput( ))
			  {
				  AutoFlush = true
			  });			  	
              Console.Write (text);			 
		  }

	  }

      public void Close()
      {
         Dispose();
      }
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
      protected void Dispose(bool disposing)
      {
         try
         {
            if (!disposed)
            {
               if (disposing)
               {
                  for (int i = 0; i < streams.Length; i++)
						if (streams[i] != null)
							streams[i].Close();
                  // Set only in the disposing path, so a second Close does nothing.
                  disposed = true;
               }
            }
         }
         catch(IOException e)
         {
            Console.WriteLine(e);
         }
      }
      ~MultiWriter()
      {
         Dispose(false);
      }

      private FileStream[] streams;

      private string[] names;

      private int streamCount;
      private bool disposed = false;
      private bool outputToConsole;
   }
}
