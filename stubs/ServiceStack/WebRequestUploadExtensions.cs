// Stand-in for the ServiceStack framework: the multipart file upload on a WebRequest that the
// served ServiceStack.Text has only in its .NET Framework / .NET Standard builds.
using System.Net;
using System.Text;

namespace ServiceStack
{
    public static class WebRequestUploadExtensions
    {
        /// <summary>
        /// Posts the file as the single part "file" of a multipart/form-data body and returns the
        /// response.
        /// </summary>
        public static WebResponse UploadFile(this WebRequest webRequest, FileInfo uploadFileInfo, string uploadFileMimeType)
        {
            using (FileStream fileStream = uploadFileInfo.OpenRead())
            {
                webRequest.UploadFile(fileStream, uploadFileInfo.Name, uploadFileMimeType);
            }
            return webRequest.GetResponse();
        }

        /// <summary>
        /// Writes the stream as the single part "file" of a multipart/form-data POST body; the
        /// caller reads the response.
        /// </summary>
        public static void UploadFile(this WebRequest webRequest, Stream fileStream, string fileName)
        {
            webRequest.UploadFile(fileStream, fileName, MimeTypes.GetMimeType(fileName));
        }

        private static void UploadFile(this WebRequest webRequest, Stream fileStream, string fileName, string mimeType)
        {
            string boundary = "----" + Guid.NewGuid().ToString("N");
            byte[] header = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName
                + "\"\r\nContent-Type: " + mimeType + "\r\n\r\n");
            byte[] footer = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");

            webRequest.Method = "POST";
            webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            using (Stream requestStream = webRequest.GetRequestStream())
            {
                requestStream.Write(header, 0, header.Length);
                fileStream.CopyTo(requestStream);
                requestStream.Write(footer, 0, footer.Length);
            }
        }
    }
}
