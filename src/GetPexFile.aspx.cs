/*
 * Streams a file to the client as a download. The posted XML supplies the session, a bare file
 * name, a type, a gzip flag, exhibit names and an optional hash. After validation, the shared
 * repository manager writes the file bytes into the response. When gzip is requested, the response
 * filter compresses whatever the repository writes. COM failures are reported by the low 16 bits
 * of their HRESULT and argument failures by the page's argument-error code.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Net.Mime; //ContentType
using System.Runtime.InteropServices; //COMException
using LNRASComLib;


namespace SelriFen
{
    /// <summary>
    /// Summary description for GetPexFile.
    /// </summary>
    public class GetPexFile : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {
            ExpirePageImmediately();

            // Control is being opened via the allowable POST method
            if (HttpMethod == "POST")
            {
                Hashtable xmlNodes = ParseXML();

                string strSessionID             = "";
                string strFile                  = "";
                string strPexType               = "";
                bool bGzip                      = false;
                string strExhibitNames          = "";
                string strHash                  = "";
                bool bStatus = true;

                // Required Parameters
                if (bStatus) strSessionID  = GetHashtableString(xmlNodes, "SessionID", out bStatus);
                if (bStatus) strFile       = GetHashtableString(xmlNodes, "File", out bStatus);
                // Same bare-name rule as the exhibit navigation page: a dot or backslash anywhere
                // in the file value rejects the request with 1600.
                if (bStatus && (strFile.Contains(".") || strFile.Contains("\\")))
                    bStatus = false;
                if (bStatus) strPexType    = GetHashtableString(xmlNodes, "File Attributes Type", out bStatus);
                // A type shorter than two characters is rejected, so "A" fails while "AB" passes.
                if (bStatus && strPexType.Length < 2) // should have at least two bits in a pex name
                    bStatus = false;

                if (bStatus)
                {
                    string strGzip = GetHashtableString(xmlNodes, "File Attributes GZip", out bStatus);
                    // Only the text "true" in any letter case turns compression on, so "TRUE" and
                    // "True" do while "1" or "yes" leave bGzip false. The node itself is still
                    // required through the out flag.
                    if (strGzip.ToLower() == "true")
                        bGzip = true;
                }
                if (bStatus)
                    strExhibitNames = GetHashtableString(xmlNodes, "Name", out bStatus);
                if (bStatus)
                    strHash = GetHashtableString(xmlNodes, "ZipCRC");

                if (!bStatus)
                {
                    ResponseError("1600");
                    return;
                }

                Response.ContentType = "application/octet-stream";
                Response.AddHeader("Content-Disposition", "attachment; filename=" + strFile);

                if (bGzip)
                {
                    // The filter must be in place before anything is written, because every byte
                    // the repository streams passes through it. The matching Content-Encoding
                    // header tells the client to decompress.
                    Response.Filter = new Ionic.Zlib.GZipStream(Response.Filter, Ionic.Zlib.CompressionMode.Compress);
                    Response.AppendHeader("Content-Encoding", "gzip");
                }

                IHttpResponseIStreamWrapper strm = new IHttpResponseIStreamWrapper(Response);
                try
                {
                    Global.RasMgr.GetPexFile(strm,
                        strSessionID,
                        strFile,
                        strPexType,
                        strExhibitNames, strHash);
                }
                catch (COMException ex)
                {
                    // COMException.ErrorCode is an HRESULT, and masking keeps its low 16 bits, so
                    // 0x80070005 is reported as "5".
                    int err = (ex.ErrorCode & 0xFFFF);
                    ResponseError(err.ToString(), ex.Message);
                }
                catch (ArgumentException ex)
                {
                    ResponseError(m_kstrArgumentException, ex.Message);
                }
            }
            else
            {
                ReportNotPostedToTheClient();
            }
        }
    } // class GetPexFile
} // SelriFen
