/*
 * Hands the result of a downloaded attachment to its handler. The constructor reads a file name
 * and an access code from the response headers into an AttachedFile. It also keeps the raw bytes
 * and the response, so SaveFile can later write the bytes to disk.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// 添付ファイルダウンロード通知イベント引数クラスです。
    /// </summary>
    public class GetAttachedFileEventArgs : ZaltavioEventArgs
    {
        HttpWebResponse response;
        byte[] data;
        AttachedFile attachedFile;
        internal GetAttachedFileEventArgs(byte[] b, string q, int p, HttpWebResponse r)
        {
            // A null response leaves both the file name and the access code null.
            string cd = r == null ? null : r.Headers["Content-Disposition"];
            if (!string.IsNullOrEmpty(cd))
            {
                // The first 21 characters of the header are dropped, and the rest is URL-decoded
                // as UTF-8 to give the file name.
                cd = cd.Substring(21);
                cd = HttpUtility.UrlDecode(cd, Encoding.UTF8);
            }
            query = q;
            processId = p;
            response = r;
            data = b;
            string code = r == null ? null : r.Headers["X-Zaltavio-Accesscode"];
            attachedFile = new AttachedFile();
            attachedFile.FileName = cd;
            attachedFile.AccessCode = code;
        }

        internal void SaveFile(string path)
        {
            // The file is written only for a 200 response, and its last write time is set to the
            // response's Last-Modified value.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                File.WriteAllBytes(path, data);
                File.SetLastWriteTime(path, response.LastModified);
            }
        }

        /// <summary>
        /// ダウンロード不要扱いの場合 true を返します。
        /// </summary>
        public bool IsNotModified
        {
            get { return response.StatusCode == HttpStatusCode.NotModified; }
        }
        /// <summary>
        /// ファイル添付状態で取得したファイルの情報を取得します。
        /// </summary>
        public AttachedFile AttachedFile
        {
            get { return attachedFile; }
        }
    }
}
