using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;

namespace SV2Client
{
    /// <summary>
    /// This is a wrapper class that unifies the FTP methods provided by .NET 4/4.5/3.5
    /// </summary>
    public static class FtpCommunication
    {
        #region Private Fields
        /// <summary>
        /// Common static logger.  Each logger is bound to a requesting class
        /// </summary>
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(FtpCommunication));

        /// <summary>
        /// Attempts in a row to reach the server before an upload fails, and the pause between them.
        /// </summary>
        private const int MaxFailedAttempts = 3;
        private static readonly TimeSpan FailedAttemptPause = TimeSpan.FromSeconds(1);
        #endregion
        #region Public Methods
        /// <summary>
        /// Asynchronously receiving a file via File Transfer Protocol (FTP).
        /// </summary>
        /// <param name="remoteSourceFile">Source file to receive</param>
        /// <param name="localDestinationFile">Destinanation file to receive</param>
        public static async Task<bool> ReceiveFileAsync(string remoteSourceFile, string localDestinationFile)
        {
            return await Task.Run(() =>
            {
                Log.Debug("FtpCommunication.ReceiveFile started with remoteSourceFile=" + remoteSourceFile +
                            " and localDestinationFile=" + localDestinationFile, "ReceiveFileAsync");
                bool sentSuccessfully = false;
                try
                {
                    // All failures are caught and logged, and the method then returns false
                    // instead of throwing.
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(remoteSourceFile);
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                    request.Credentials = new NetworkCredential("anonymous", "janeDoe@contoso.com");

                    FtpWebResponse response = (FtpWebResponse)request.GetResponse();

                    Stream responseStream = response.GetResponseStream();
                    Stream fileStream = File.Create(localDestinationFile);
                    // The whole remote file is copied into a newly created local file, overwriting
                    // any existing file of that name.
                    responseStream.CopyTo(fileStream);
                    fileStream.Close();

                    // Not nessesarily the most robust way to close a response.
                    response.Close();

                    // Success is set only after the copy and both closes have finished without an
                    // exception.
                    sentSuccessfully = true;
                }
                catch (Exception e)
                {
                    Log.Error("FtpCommunication.ReceiveFile threw exception", e, "ReceiveFileAsync");
                }
                Log.Debug("FtpCommunication.ReceiveFile completed.", "ReceiveFileAsync");
                return sentSuccessfully;
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// Asynchronously sending a a file via File Transfer Protocol (FTP).
        /// </summary>
        /// <param name="localSourceFile">Source file to send</param>
        /// <param name="remoteDestinationFile">Destinanation file to recceive</param>
        public static async Task<bool> SendFileAsync(string localSourceFile, string remoteDestinationFile, IProgress<Double> progress)
        {
            return await Task.Run(() =>
            {
                Log.Debug("FtpCommunication.SendFile started with localSourceFile=" + localSourceFile +
                            " and remoteDestinationFile=" + remoteDestinationFile, "SendFileAsync");
                bool sentSuccessfully = false;

                NetworkCredential credentials = new NetworkCredential("anonymous", "janeDoe@contoso.com");
                FtpWebRequest request = null;
                FileStream fileStream = null;
                long fileLength = 0;
                Stream requestStream = null;
                bool prepareToSend = false;
                // Attempts in a row that could not reach the server; a paced few, then the upload fails.
                int failedAttempts = 0;

                // Open a File Stream to Read the File for Upload
                if (System.IO.File.Exists(localSourceFile))
                {
                    try
                    {
                        fileStream = new System.IO.FileStream(localSourceFile, FileMode.Open, FileAccess.Read);
                    }
                    catch (System.IO.IOException)
                    {
                        return false;
                    }
                    catch (System.Security.SecurityException)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                // Define chunk size for transfer, min 4MB and max 64MB based on percentage size
                long bufferLength = fileStream.Length / 20; // try update every 5%
                // Chunk size is a twentieth of the file, held between 4 MB and 64 MB. A 200 MB
                // file gives 10 MB chunks and about twenty progress reports, while a 20 MB file is
                // raised to 4 MB and a 2 GB file is capped at 64 MB.
                long chunkSize = Math.Min(67108864L, Math.Max(4194304L, bufferLength));
                byte[] clientData = new byte[chunkSize];

                // Start new or try resume upload
                while (!sentSuccessfully)
                {
                    // Try create new upload or reopen stream at the current position for further access try
                    try
                    {
                        fileLength = fileStream.Length;
                        request = (FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                        request.Method = WebRequestMethods.Ftp.UploadFile;
                        request.Credentials = credentials;
                        request.ContentLength = fileLength;
                        requestStream = request.GetRequestStream();
                        prepareToSend = true;
                        failedAttempts = 0;
                    }
                    catch (Exception e)
                    {
                        Log.Error("FtpCommunication.SendFile request.GetRequestStream() threw exception", e, "SendFileAsync");
                        if (!WaitBeforeNextAttempt(ref failedAttempts))
                        {
                            fileStream.Close();
                            return false;
                        }
                    }

                    // Prepare for send
                    if (prepareToSend)
                    {
                        long streamPosition = 0;
                        long overallReceivedBytes = 0; // total number of bytes received

                        // Each pass reads one chunk and does not move on until the whole chunk has
                        // been written, resuming as long as the server can be reached again.
                        while (streamPosition < fileLength)
                        {
                            long bytesToRead = Math.Min(fileLength - streamPosition, chunkSize);
                            // The buffer is reused for every chunk. Only the first bytesToRead
                            // bytes are written, so leftover data past that point from an earlier
                            // chunk is never sent.
                            fileStream.Read(clientData, 0, (int)bytesToRead);
                            int offset = 0;
                            bool success = false;
                            long lengthToWrite = bytesToRead;

                            // Process send
                            while (!success)
                            {
                                try
                                {
                                    requestStream.Write(clientData, offset, (int)lengthToWrite);
                                    // Reset flag
                                    success = true;

                                    // Reset offset
                                    offset = 0;

                                    // Add total length value for update based on total len
                                    overallReceivedBytes += lengthToWrite;

                                    if (null != progress) {
                                        // Progress is a percentage from 0 to 100, based on bytes
                                        // handed to the request stream rather than bytes confirmed
                                        // by the server.
                                        progress.Report((double)overallReceivedBytes / (double)fileLength * 100);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Error("FtpCommunication.SendFile requestStream.Write() threw exception", e, "SendFileAsync");
                                    // Reset prepareToSend flag
                                    prepareToSend = false;
                                }

                                // Connection interrupted? try resume
                                while (!prepareToSend)
                                {
                                    // Try resume upload
                                    try
                                    {
                                        // Reopen upload at current written length
                                        FtpWebRequest offsetRequest = (FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                                        offsetRequest.Credentials = credentials;
                                        offsetRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                                        FtpWebResponse offsetResponse = (FtpWebResponse)offsetRequest.GetResponse();
                                        long receivedBytes = offsetResponse.ContentLength;
                                        offsetResponse.Close();

                                        // Calculate new lengths based on old total len
                                        offset = (int)(receivedBytes % chunkSize);
                                        // Only the unsent tail of the current chunk is written;
                                        // the next chunk's read then continues from the file
                                        // stream's unchanged position.
                                        lengthToWrite = Math.Min(fileLength - streamPosition, chunkSize) - offset;

                                        // Reinit new streams
                                        request = (FtpWebRequest)WebRequest.Create(remoteDestinationFile);
                                        // Append adds to the partial remote file instead of
                                        // replacing it, so the resumed write must not repeat bytes
                                        // the server already holds.
                                        request.Method = WebRequestMethods.Ftp.AppendFile;
                                        request.Credentials = credentials;
                                        // The content length announced for the append covers
                                        // everything still missing from the file, not only the
                                        // rest of the current chunk.
                                        request.ContentLength = fileLength - receivedBytes;
                                        requestStream = request.GetRequestStream();
                                        prepareToSend = true;
                                        failedAttempts = 0;
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error("FtpCommunication.SendFile access retry threw exception", e, "SendFileAsync");
                                        if (!WaitBeforeNextAttempt(ref failedAttempts))
                                        {
                                            fileStream.Close();
                                            return false;
                                        }
                                    }
                                }
                            }
                            streamPosition += bytesToRead;
                        }

                        // Cleanup
                        try
                        {
                            fileStream.Close();
                            requestStream.Close();
                            // The final response is fetched only after the request stream is
                            // closed, because FTP reports the result of an upload once the data
                            // channel ends.
                            FtpWebResponse response = (FtpWebResponse)request.GetResponse();

                            // Not nessesarily the most robust way to close a response
                            response.Close();
                        }
                        catch (Exception e)
                        {
                            Log.Error("FtpCommunication.SendFile cleanup threw exception", e, "SendFileAsync");
                            return false;
                        }
                        // Once the chunk loop and cleanup have run, the upload counts as done; a
                        // failed cleanup or final response ends the upload as failed.
                        sentSuccessfully = true;
                    }
                }
                Log.Debug("FtpCommunication.SendFile completed.", "SendFileAsync");
                return sentSuccessfully;
            }).ConfigureAwait(false);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Counts a failed attempt to reach the server and pauses before the next one; false once
        /// <see cref="MaxFailedAttempts"/> have failed in a row.
        /// </summary>
        private static bool WaitBeforeNextAttempt(ref int failedAttempts)
        {
            if (++failedAttempts >= MaxFailedAttempts)
            {
                return false;
            }

            System.Threading.Thread.Sleep(FailedAttemptPause);
            return true;
        }
        #endregion

    }
}
