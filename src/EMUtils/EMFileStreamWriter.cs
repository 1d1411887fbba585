/*
 * Writes text to a new or truncated file through a StreamWriter over a FileStream. Close flushes
 * the writer and the operating-system buffers before closing both streams. Dispose calls Close
 * while both streams are still open, and the finalizer path releases nothing.
 */
using System;
using System.IO;
using System.Text;

namespace EMUtils
{
    public class EMFileStreamWriter : IDisposable
    {
        private FileStream _fs;

        private StreamWriter _sw;

        private Encoding _encoding = Encoding.UTF8;

        public EMFileStreamWriter(string path, Encoding encoding)
        {
            this._encoding = encoding;


            // FileMode.Create truncates any existing file at path.
            this._fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            this._sw = new StreamWriter(this._fs, this._encoding);
        }
        public void WriteLine(string value)
        {
            this._sw.WriteLine(value);
        }
        public void Write(string value)
        {
            this._sw.Write(value);
        }
        public void Close()
        {
            this._sw.Flush();
            this._fs.Flush(true);

            this._sw.Close();
            this._fs.Close();

            // Nulling the fields makes a later Dispose do nothing, but it also means Write and
            // WriteLine cannot be used after Close.
            this._sw = null;
            this._fs = null;
        }
        public void Dispose()                
        {
            Dispose(true);
        }
        ~EMFileStreamWriter()
        {
            Dispose(false);
        }
       /// <summary>
       /// Only the explicit Dispose path (true) closes anything. A lone remaining stream is closed
       /// by itself.
       /// </summary>
       protected void Dispose(bool itIsSafeToAlsoFreeManagedObjects)
        {
            if (itIsSafeToAlsoFreeManagedObjects)            
            {
                if ((_sw != null) && (_fs != null))
                {
                    Close();
                    return;
                }
                if (_sw != null)
                {
                    _sw.Close();
                    return;
                }
                if (_fs != null)
                {
                    _fs.Close();
                }
            }            
        }

    }
}
