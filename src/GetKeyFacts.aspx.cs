/*
 * Serves POST requests for key-fact data. The session ID and a numeric key-fact ID are read from
 * the posted XML, and the shared repository manager then writes its XML answer directly into the
 * response stream. A missing or non-numeric value yields error 1600, and any exception from the
 * repository call is reported as DEVERROR.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Net.Mime; //ContentType
using System.Runtime.InteropServices; //COMException

namespace SelriFen
{
    /// <summary>
    /// Summary description for GetKeyFacts.
    /// </summary>
    public class GetKeyFacts : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {
            ExpirePageImmediately();

            // Control is being oppened via the allowable POST method
            if (HttpMethod == "POST")
            {
                Hashtable xmlNodes = ParseXML();

                string strSessionID    = "";
                int    iKeyFactID      = 0;
                bool bStatus = true;

                // Required Parameters
                if (bStatus) strSessionID = GetHashtableString(xmlNodes, "SessionID", out bStatus);
                if (bStatus)
                {
                    string strFID = GetHashtableString(xmlNodes, "KeyFactID", out bStatus);
                    // Parsing runs only when the lookup succeeded, so a missing node and text like
                    // "12a" both leave bStatus false, while "42" gives iKeyFactID 42.
                    if (bStatus) bStatus = int.TryParse(strFID, out iKeyFactID);
                }

                if (!bStatus)
                {
                    ResponseError("1600");
                    return;
                }

                // Wraps the response's output stream so the repository writes XML straight to the
                // client and gets a failed write if the client disconnects.
                IHttpResponseIStreamWrapper strm = new IHttpResponseIStreamWrapper(HttpContext.Current.Response);
                try
                {
                    // Set the Content Type
                    Response.ContentType = "text/xml";

                    // Call the repository
                    Global.RasMgr.GetKeyFacts(
                        strm,
                        strSessionID,
                        iKeyFactID);
                }
                catch (Exception ex)
                {
                    ResponseError("DEVERROR", ex.Message);
                }
            }
            else
            {
                ReportNotPostedToTheClient();
            }
        }
    } // class GetKeyFacts
} // SelriFen
