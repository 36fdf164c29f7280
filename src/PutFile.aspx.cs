/*
 * Uploads a file. Unlike the XML-driven pages, its parameters come from Request.Params and the
 * request body is the file itself. After checking the required SessionID, FileName, FileType and
 * GZip values, it optionally installs a gzip decompression filter on the request. It then hands a
 * stream over the input, together with an optional hash, to the shared repository manager.
 */
using System;
using System.Xml; //XMLReaderSettings
using System.Net; //Content-Encoding=gzip header
using System.Collections; //Hashtable
using System.Web; //
using System.Net.Mime; //ContentType
using System.Runtime.InteropServices; //COMException
using LNRASComLib;

namespace SelriFen
{
    /// <summary>
    /// Summary description for PutFile.
    /// </summary>
    public class PutFile : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {
            ExpirePageImmediately();

            if (HttpMethod == "POST")
            {
                string missingParameters = "";
                // Request.Params merges query string, form, cookie and server variable values, so
                // each parameter may arrive through any of these.
                string sessionID = Request.Params["SessionID"];
                if (sessionID == null)
                    missingParameters = "SessionID";
                string strFile = Request.Params["FileName"];
                if (strFile == null)
                    missingParameters += " FileName";
                string exUpType = Request.Params["FileType"];
                if (exUpType == null)
                    missingParameters += " FileType";
                bool zipped = false;
                string gzip = Request.Params["GZip"];
                if (gzip != null)
                    zipped = gzip.ToUpper() == "TRUE";
                else
                    missingParameters += " GZip";
                string cryptoHash = Request.Params["Hash"];
                // The hash is optional, and when it is absent an empty string is passed on.
                if (cryptoHash == null)
                    cryptoHash = "";

                if (missingParameters == "")
                {
                    if (zipped)
                        Request.Filter = new Ionic.Zlib.GZipStream(Request.Filter, Ionic.Zlib.CompressionMode.Decompress);
                    IStreamWrapper strm = null;
                    try
                    {
                        strm = new IStreamWrapper(HttpContext.Current.Request.InputStream);
                        Global.RasMgr.PutFile(strm,
                                        sessionID, strFile, exUpType, cryptoHash, zipped);

                        // Written only after PutFile returns without throwing.
                        Response.Write("<FileUploadOK/>");
                    }
                    catch (COMException ex)
                    {
                        int err = (ex.ErrorCode & 0xFFFF);
                        ResponseError(err.ToString(), ex.Message);
                    }
                    catch (ArgumentException ex)
                    {
                        ResponseError(m_kstrArgumentException, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        SendErrorResponse(ex.Message);
                    }
                }
                else
                {
                    missingParameters = missingParameters.Insert(0, "Invalid Parameters: ");
                    ResponseError("1600", missingParameters);
                    return;
                }

            }
            else
            {
                ReportNotPostedToTheClient();
            }
        }
    } // class PutFile
} // SelriFen
