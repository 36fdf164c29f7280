/*
 * Serves POST requests for exhibit navigation data. It reads the request's XML nodes and checks
 * the required session, file and attribute values in order, stopping at the first failure. It then
 * has the shared repository manager stream an XML reply into the HTTP response through a stream
 * wrapper that stops writing when the client disconnects. Any failed check answers with error code
 * 1600. Requests that are not POSTs get the not-posted report.
 */
using System;
using System.IO;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Net.Mime;
using LNRASComLib;

namespace SelriFen
{
    /// <summary>
    /// Summary description for GetFileTXExhibitNav.
    /// </summary>
    public class GetFileTXExhibitNav : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {
            ExpirePageImmediately();

            // Control is being oppened via the allowable POST method
            if (HttpMethod == "POST")
            {
                Hashtable xmlNodes = ParseXML();

                string strSessionID              = "";
                int    iFileAttributeID          = 0;
                string strFile                   = "";
                string strTxExhibitNavType       = "";
                // No request node fills this value, so the repository always receives an empty
                // matter group from this page.
                string strMatterGroup            = "";
                bool bStatus                     = true;

                // Required Parameters
                if (bStatus) strSessionID        = GetHashtableString(xmlNodes, "SessionID", out bStatus);
                if (bStatus) strFile             = GetHashtableString(xmlNodes, "File", out bStatus);
                // The file value must be a bare name: any dot or backslash rejects the request, so
                // "exhibit01" passes while "exhibit01.xml" or "dir\exhibit01" fail with 1600.
                if (bStatus && (strFile.Contains(".") || strFile.Contains("\\")))
                    bStatus = false;
                if (bStatus) strTxExhibitNavType = GetHashtableString(xmlNodes, "File Attributes Type", out bStatus);
                // This lookup uses the overload with no out flag, so the step passes or fails only
                // on whether the returned text parses as an int.
                if (bStatus) bStatus             = int.TryParse(GetHashtableString(xmlNodes, "File Attributes ID"), out iFileAttributeID);

                if (!bStatus)
                {
                    ResponseError("1600");
                    return;
                }

                // The wrapper writes into the current response's output stream and refuses further
                // writes once the client has gone.
                IHttpResponseIStreamWrapper strm = new IHttpResponseIStreamWrapper(HttpContext.Current.Response);
                try
                {
                    // Set the Content Type
                    Response.ContentType = "text/xml";

                    // Call the repository
                    Global.RasMgr.GetFileTxExhibitNav(strm,
                        strSessionID,
                        iFileAttributeID,
                        strFile,
                        strTxExhibitNavType,
                        strMatterGroup);
                }
                catch (Exception ex)
                {
                    // Any exception from the repository call is reported with the DEVERROR code
                    // and its message. This includes the failed write raised by the wrapper when
                    // the client disconnects.
                    ResponseError("DEVERROR", ex.Message);
                }
            }
            else
            {
                ReportNotPostedToTheClient();
            }
        }
    } // class GetFileTXExhibitNav
} // SelriFen
