using System.IO;
using UnityEngine.Networking;

namespace AssetBundles
{
    /// <summary> Writes downloaded data straight to a file instead of keeping it in memory. </summary>
    public class DownloadHandlerFile : DownloadHandlerScript
    {
        private FileStream _stream;

        /// <summary> True once the content is complete, or the handler was disposed. </summary>
        public bool IsStreamClosed
        {
            get { return this._stream == null; }
        }

        public DownloadHandlerFile(string path, int bufferSize, FileShare share)
                : base(new byte[bufferSize])
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            this._stream = new FileStream(path, FileMode.Create, FileAccess.Write, share, bufferSize);
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            this._stream.Write(data, 0, dataLength);
            return true;
        }

        protected override void CompleteContent()
        {
            this.Close();
        }

        public override void Dispose()
        {
            this.Close();
            base.Dispose();
        }

        private void Close()
        {
            if (this._stream != null)
            {
                this._stream.Dispose();
                this._stream = null;
            }
        }
    }
}
