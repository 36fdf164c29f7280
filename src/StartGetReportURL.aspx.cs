/*
 * Starts report URL generation. The posted XML supplies the session, report GUID, an options and
 * filters XML string, and four integer settings, each read only while all previous reads
 * succeeded. The shared repository manager returns a task ID and a URL through ref arguments. Both
 * are written back in one StartGetReportURLOK element. Any missing or non-integer value gives
 * error 1600, and any exception from the repository call gives DEVERROR with its message.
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
    /// Summary description for StartGetReportURL.
    /// </summary>
    public class StartGetReportURL : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {
            ExpirePageImmediately();

            // Control is being oppened via the allowable POST method
            if (HttpMethod == "POST")
            {
                Hashtable xmlNodes = ParseXML();

                string strSessionID      = "";
                string strReportGuid     = "";
                string strOptionsFilters = "";
                string strStartId = "";
                string strEndId = "";
                string strZoomFactor = "";
                string strItemsPerPage = "";
                string strURL = "";
                string strTaskID = "";
                int iStartId = 0;
                int iEndId = 0;
                int iZoomFactor = 0;
                int iItemsPerPage = 0;
                bool bStatus = true;

                // Required Parameters
                if (bStatus) strSessionID = GetHashtableString(xmlNodes, "SessionID", out bStatus);
                if (bStatus) strReportGuid = GetHashtableString(xmlNodes, "ReportGuid", out bStatus);
                // The options and filters XML is passed through as text without being parsed here.
                if (bStatus) strOptionsFilters = GetHashtableString(xmlNodes, "OptionsFiltersXML", out bStatus);
                if (bStatus)
                {
                    strStartId = GetHashtableString(xmlNodes, "StartId", out bStatus);
                    // The lookup's flag is replaced by the TryParse result, so this step and the
                    // three after it depend only on whether the returned text parses as an int.
                    bStatus = int.TryParse(strStartId, out iStartId);
                }
                if (bStatus)
                {
                    strEndId = GetHashtableString(xmlNodes, "EndId", out bStatus);
                    bStatus = int.TryParse(strEndId, out iEndId);
                }
                if (bStatus)
                {
                    strItemsPerPage = GetHashtableString(xmlNodes, "ItemsPerPage", out bStatus);
                    bStatus = int.TryParse(strItemsPerPage, out iItemsPerPage);
                }
                if (bStatus)
                {
                    strZoomFactor = GetHashtableString(xmlNodes, "ZoomFactor", out bStatus);
                    bStatus = int.TryParse(strZoomFactor, out iZoomFactor);
                }
                
                if (!bStatus)
                {
                    ResponseError("1600");
                    return;
                }

                // The ints are cast to uint unchecked below, so a StartId of -1 reaches the
                // repository as 4294967295.
                try
                {
                    // Set the Content Type
                    Response.ContentType = "text/xml";
                    
                    // Call the repository
                    Global.RasMgr.StartGetReportURL(
                        strSessionID,
                        strReportGuid,
                        strOptionsFilters,
                        (uint)iStartId,
                        (uint)iEndId,
                        (uint)iItemsPerPage,
                        (uint)iZoomFactor,
                        ref strTaskID,
                        ref strURL);

                    // The URL is escaped so characters such as & and < cannot break the element;
                    // "a?x=1&y=2" is written as "a?x=1&amp;y=2". The task ID is inserted as
                    // returned.
                    Response.Write(String.Format("<StartGetReportURLOK><TaskID>{0}</TaskID><URL>{1}</URL></StartGetReportURLOK>", strTaskID, System.Security.SecurityElement.Escape(strURL)));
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
    } // class StartGetReportURL
} // SelriFen
