/*
 * Exercises the file pages of the running service through the shared fixture. Each test opens a
 * fresh session with the sample case open, uploads or probes a file, and checks the answer.
 * Uploads go through ServiceFixture.PutFile. Downloads go through PostXml because their body is
 * raw bytes that must be compared exactly. Refusals are asserted as status 299 with an Error
 * element whose Number tells the cases apart.
 */
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using Xunit;

namespace SelriFen.Tests
{
    [Collection("Service")]
    public class FileTests
    {
        private readonly ServiceFixture m_oService;
        /// <summary>
        /// 100000 bytes of pseudo-random content. The fixed seed 7 in the constructor gives every
        /// test instance the same bytes, so an upload and its download can be compared byte for
        /// byte.
        /// </summary>
        private readonly byte[] m_abFile = new byte[100000];

        public FileTests(ServiceFixture oService)
        {
            m_oService = oService;
            new System.Random(7).NextBytes(m_abFile);
        }

        /// <summary>
        /// Posts XML to a page and hands back the whole response. ServiceFixture.Post reads the
        /// body as a string, which would mangle binary file content.
        /// </summary>
        private HttpResponseMessage PostXml(string strPage, string strXml)
        {
            return m_oService.Client.PostAsync("WS/" + strPage, new StringContent(strXml, Encoding.UTF8, "text/xml")).Result;
        }

        [Fact]
        public void PutFileThenGetFileGivesTheBytesBack()
        {
            string strSessionID = m_oService.OpenCase();
            // Uploaded with GZip=FALSE, so the body is sent as the plain bytes.
            Assert.Equal((200, "<FileUploadOK/>"), m_oService.PutFile(strSessionID, "Image", "plain.bin", m_abFile));
            HttpResponseMessage oResponse = PostXml("GetFile.aspx", "<GetFile><SessionID>" + strSessionID + "</SessionID><File Type=\"Image\" GZip=\"false\">plain.bin</File></GetFile>");
            Assert.Equal(m_abFile, oResponse.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void GzipUploadAndGzipDownloadRoundTrip()
        {
            string strSessionID = m_oService.OpenCase();
            // Disposing the GZipStream at the end of the using block writes the gzip footer.
            // ToArray still works afterwards on the closed MemoryStream.
            MemoryStream oZipped = new MemoryStream();
            using (GZipStream oGZip = new GZipStream(oZipped, CompressionMode.Compress))
                oGZip.Write(m_abFile, 0, m_abFile.Length);
            // The body is already compressed and the flag tells the service so with GZip=TRUE.
            Assert.Equal((200, "<FileUploadOK/>"), m_oService.PutFile(strSessionID, "Image", "zipped.bin", oZipped.ToArray(), true));

            HttpResponseMessage oResponse = PostXml("GetFile.aspx", "<GetFile><SessionID>" + strSessionID + "</SessionID><File Type=\"Image\" GZip=\"true\">zipped.bin</File></GetFile>");
            // This HttpClient does no automatic decompression, so the test checks the
            // Content-Encoding header and unpacks the body itself.
            Assert.Contains("gzip", oResponse.Content.Headers.ContentEncoding);
            MemoryStream oUnzipped = new MemoryStream();
            new GZipStream(oResponse.Content.ReadAsStreamAsync().Result, CompressionMode.Decompress).CopyTo(oUnzipped);
            Assert.Equal(m_abFile, oUnzipped.ToArray());
        }

        [Fact]
        public void RemovedFileNoLongerExists()
        {
            string strSessionID = m_oService.OpenCase();
            m_oService.PutFile(strSessionID, "Image", "removed.bin", m_abFile);
            // One request body serves both FileExists and RemoveFile; it carries no GZip
            // attribute.
            string strRequest = "<X><SessionID>" + strSessionID + "</SessionID><File Type=\"Image\">removed.bin</File></X>";
            // The order exists, remove, absent shows that the removal itself is what changes the
            // answer.
            Assert.Equal((200, "<FileExistsOK>True</FileExistsOK>"), m_oService.Post("FileExists.aspx", strRequest));
            Assert.Equal((200, "<RemoveFileOK/>"), m_oService.Post("RemoveFile.aspx", strRequest));
            Assert.Equal((200, "<FileExistsOK>False</FileExistsOK>"), m_oService.Post("FileExists.aspx", strRequest));
        }

        [Fact]
        public void GetFileAnnotAttachmentGivesTheAttachment()
        {
            string strSessionID = m_oService.OpenCase();
            // Stored with type Attachments, while the attachment page names the file only by
            // FilePath, with no type.
            m_oService.PutFile(strSessionID, "Attachments", "note.bin", m_abFile);
            HttpResponseMessage oResponse = PostXml("GetFileAnnotAttachment.aspx", "<X><SessionID>" + strSessionID + "</SessionID><FilePath>note.bin</FilePath></X>");
            Assert.Equal(m_abFile, oResponse.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void GetPexFileGivesTheFileOfThatType()
        {
            string strSessionID = m_oService.OpenCase();
            m_oService.PutFile(strSessionID, "PexA", "Doc1", m_abFile);
            // The PexA name has no extension; the next test shows that a name with a dot is
            // refused.
            HttpResponseMessage oResponse = PostXml("GetPexFile.aspx", "<X><SessionID>" + strSessionID + "</SessionID><File Type=\"PexA\" GZip=\"false\">Doc1</File><Name/></X>");
            Assert.Equal(m_abFile, oResponse.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void GetPexFileWithADotIsRefusedByThePage()
        {
            string strSessionID = m_oService.OpenCase();
            // Nothing is uploaded here. The dot in Doc1.txt alone draws Number 1600, not the
            // Number 2 that a missing file gets.
            var (iStatus, strBody) = m_oService.Post("GetPexFile.aspx", "<X><SessionID>" + strSessionID + "</SessionID><File Type=\"PexA\" GZip=\"false\">Doc1.txt</File><Name/></X>");
            Assert.Equal(299, iStatus);
            Assert.StartsWith("<Error Number=\"1600\">", strBody);
        }

        [Fact]
        public void FileCallWithNoCaseOpenIsRefused()
        {
            // Login without OpenCase gives a session with no case, and the upload is refused with
            // 5023.
            var (iStatus, strBody) = m_oService.PutFile(m_oService.Login(), "Image", "nocase.bin", m_abFile);
            Assert.Equal(299, iStatus);
            Assert.StartsWith("<Error Number=\"5023\">", strBody);
        }

        [Theory]
        [InlineData("GetFile.aspx")]
        [InlineData("RemoveFile.aspx")]
        public void MissingFileIsNotFound(string strPage)
        {
            string strSessionID = m_oService.OpenCase();
            // missing.bin is never uploaded by any test, so both pages answer Number 2. The same
            // body, GZip attribute included, goes to both.
            var (iStatus, strBody) = m_oService.Post(strPage, "<X><SessionID>" + strSessionID + "</SessionID><File Type=\"Image\" GZip=\"false\">missing.bin</File></X>");
            Assert.Equal(299, iStatus);
            Assert.StartsWith("<Error Number=\"2\">", strBody);
        }
    }
}
