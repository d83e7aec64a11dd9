using System;
using System.IO;
using System.Net;
using Matrox;

namespace Sv2Updater
{
    /// <summary>
    /// FTP copy of update files to the unit's updater folder (ftp://&lt;unit&gt;/&lt;file&gt;) over
    /// FtpWebRequest. An empty user name signs in anonymously.
    /// </summary>
    public class FtpCommunication
    {
        protected static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private readonly NetworkCredential credentials;

        public FtpCommunication(string userName, string password)
        {
            if (!string.IsNullOrEmpty(userName))
            {
                this.credentials = new NetworkCredential(userName, password);
            }
        }

        /// <summary>
        /// True when the FTP folder at the URL can be listed.
        /// </summary>
        public bool CheckFtpConnection(string url)
        {
            return this.Request(url, WebRequestMethods.Ftp.ListDirectory);
        }

        /// <summary>
        /// Deletes the remote file; false when it could not (for example when it does not exist).
        /// </summary>
        public bool DeleteFile(string url)
        {
            return this.Request(url, WebRequestMethods.Ftp.DeleteFile);
        }

        /// <summary>
        /// Uploads the local file to the remote URL; bytesCopied counts what was written.
        /// </summary>
        public bool SendFile(string localPath, string remoteUrl, out long bytesCopied)
        {
            bytesCopied = 0;
            try
            {
                FtpWebRequest request = this.CreateRequest(remoteUrl, WebRequestMethods.Ftp.UploadFile);
                using (FileStream source = new FileStream(localPath, FileMode.Open, FileAccess.Read))
                {
                    request.ContentLength = source.Length;
                    using (Stream destination = request.GetRequestStream())
                    {
                        byte[] buffer = new byte[81920];
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            destination.Write(buffer, 0, read);
                            bytesCopied += read;
                        }
                    }
                }

                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == FtpStatusCode.ClosingData || response.StatusCode == FtpStatusCode.FileActionOK;
                }
            }
            catch (Exception e)
            {
                Log.Debug("SendFile threw an exception: ", e);
                return false;
            }
        }

        private bool Request(string url, string method)
        {
            try
            {
                using (FtpWebResponse response = (FtpWebResponse)this.CreateRequest(url, method).GetResponse())
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Debug(method + " " + url + " threw an exception: ", e);
                return false;
            }
        }

        private FtpWebRequest CreateRequest(string url, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(WebUpdaterClient.FixIPv6Address(url));
            request.Method = method;
            request.Proxy = null;
            request.UsePassive = true;
            if (this.credentials != null)
            {
                request.Credentials = this.credentials;
            }
            return request;
        }
    }
}
