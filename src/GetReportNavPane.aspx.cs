/*
 * Returns the navigation pane for a report. It parses a long list of required and optional values
 * from the posted XML, each step running only while every earlier step succeeded. It then passes
 * them all, converted to unsigned 32-bit values, to the shared repository manager, which writes
 * XML into the response stream. The integer fields start at -1 or 0, but each required field
 * overwrites its starting value once parsed. The optional search highlight and image-text settings
 * keep their defaults when their nodes are absent. Any parse failure ends with error 1600.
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
    /// Summary description for GetReportNavPane.
    /// </summary>
    public class GetReportNavPane : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {

            ExpirePageImmediately();

            // Control is being oppened via the allowable POST method
            if (HttpMethod == "POST")
            {
                Hashtable xmlNodes = ParseXML();

                string strSessionID = "";
                string strReportGuid = "";
                int iIssueId = 0;
                int iReportNavType = 0;
                int iDocumentType = 0;
                int iDocumentID = -1;
                int iGroupIndex = -1;
                int iAnnotID = -1;
                UInt64 i64IssueHilite = 0;
                UInt64 i64AutoTagHilite = 0;
                UInt64 i64QuickMarkHilite = 0;

                // This default survives only when the optional search highlight node is absent.
                UInt64 i64SearchHilite = 0xB4B4B4;

                bool bStatus = true;
                bool bConflateFlag = false;
                bool bShowIssueNumbering = false;
                // Defaults to true, and only an "ExtractImageText" node that parses to 0 turns it
                // off.
                bool bExtractImageText = true;

                // Required Parameters
                if (bStatus) strSessionID = GetHashtableString(xmlNodes, "SessionID", out bStatus);
                if (bStatus) strReportGuid = GetHashtableString(xmlNodes, "ReportGuid", out bStatus);
                if (bStatus)
                {
                    string strIID = GetHashtableString(xmlNodes, "IssueId", out bStatus);
                    // The lookup's flag is replaced by the TryParse result, so this step passes
                    // whenever the returned text parses as an int. The same pattern applies to the
                    // integer fields that follow.
                    bStatus = int.TryParse(strIID, out iIssueId);
                }
                if (bStatus)
                {
                    string strRType = GetHashtableString(xmlNodes, "ReportNavType", out bStatus);
                    bStatus = int.TryParse(strRType, out iReportNavType);
                }
                if (bStatus)
                {
                    string strDT = GetHashtableString(xmlNodes, "DocumentType", out bStatus);
                    bStatus = int.TryParse(strDT, out iDocumentType);
                }
                if (bStatus)
                {
                    string strDID = GetHashtableString(xmlNodes, "DocID", out bStatus);
                    bStatus = int.TryParse(strDID, out iDocumentID);
                }
                if (bStatus)
                {
                    string strGI = GetHashtableString(xmlNodes, "GroupIndex", out bStatus);
                    bStatus = int.TryParse(strGI, out iGroupIndex);
                }
                if (bStatus)
                {
                    string strAI = GetHashtableString(xmlNodes, "AnnotType", out bStatus);
                    bStatus = int.TryParse(strAI, out iAnnotID);
                }
                if (bStatus)
                {
                    string strSIN = GetHashtableString(xmlNodes, "ShowIssueNumbering", out bStatus);
                    int iSIN = 0;
                    bStatus = int.TryParse(strSIN, out iSIN);
                    // Any nonzero integer enables numbering, so "0" gives false while "1" or "-3"
                    // give true.
                    bShowIssueNumbering = (0 != iSIN);
                }
                if (bStatus)
                    bStatus = UInt64.TryParse(GetHashtableString(xmlNodes, "Colors Attributes Issue"), out i64IssueHilite);
                if (bStatus)
                    bStatus = UInt64.TryParse(GetHashtableString(xmlNodes, "Colors Attributes AutoTag"), out i64AutoTagHilite);
                if (bStatus)
                    bStatus = UInt64.TryParse(GetHashtableString(xmlNodes, "Colors Attributes QuickMark"), out i64QuickMarkHilite);
                
                if (bStatus)
                {
                    bool bStatusOptional = true;
                    string strSearchHilite = GetHashtableString(xmlNodes, "Colors Attributes SearchHilite", out bStatusOptional);
                    // An absent optional node leaves both the default and bStatus untouched, while
                    // a present but unparsable one fails the request.
                    if (bStatusOptional)
                    {
                        bStatus = UInt64.TryParse(strSearchHilite, out i64SearchHilite);
                    }
                }

                // Required Parameters
                if (bStatus)
                {
                    int iConflateFlag = 0;
                    // Read with no out flag, so the request passes only if the returned text
                    // parses as an int, and any nonzero value sets the flag.
                    bStatus = int.TryParse(GetHashtableString(xmlNodes, "ConflateFlag"), out iConflateFlag);
                    bConflateFlag = (0 != iConflateFlag);
                }

                // Optional Parameters
                if (bStatus)
                {
                    bool bStatusOptional = true;
                    string strSearchHilite = GetHashtableString(xmlNodes, "Colors Attributes SearchHilite", out bStatusOptional);
                    if (bStatusOptional)
                        bStatus = UInt64.TryParse(strSearchHilite, out i64SearchHilite);
                }

                if (bStatus)
                {
                    bool extractTextOptional = true;
                    string strExtractText = GetHashtableString(xmlNodes, "ExtractImageText", out extractTextOptional);
                    // When the node is present it must parse as an int: "0" turns extraction off,
                    // and any other integer keeps it on.
                    if (extractTextOptional)
                    {
                        int iExtractText = 0;
                        bStatus = int.TryParse(strExtractText, out iExtractText);
                        bExtractImageText = (0 != iExtractText);
                    }
                }
                if (!bStatus)
                {
                    ResponseError("1600");
                    return;
                }

                IHttpResponseIStreamWrapper strm = new IHttpResponseIStreamWrapper(HttpContext.Current.Response);
                // The casts below run in C#'s default unchecked context, so the repository sees
                // only the low 32 bits of each value. A DocID of -1 arrives as 4294967295, and a
                // color of 0x1000000FF arrives as 0xFF.
                try
                {
                    // Set the Content Type
                    Response.ContentType = "text/xml";

                    // Call the repository
                    Global.RasMgr.GetReportNavPane(
                        strm,
                        strSessionID,
                        strReportGuid,
                        (uint)iIssueId,
                        (uint)iReportNavType,
                        (uint)iDocumentType,
                        (uint)iDocumentID,
                        (uint)iGroupIndex,
                        (uint)iAnnotID,
                        (uint)i64IssueHilite,
                        (uint)i64AutoTagHilite,
                        (uint)i64QuickMarkHilite,
                        (uint)i64SearchHilite,
                        bConflateFlag,
                        bShowIssueNumbering,
                        bExtractImageText);
                }
                catch (Exception ex)
                {
                    // Any exception from the repository call, including a failed write after the
                    // client disconnects, is reported as DEVERROR with its message.
                    ResponseError("DEVERROR", ex.Message);
                }
            }
            else
            {
                ReportNotPostedToTheClient();
            }
        }
    } // class GetReportNavPane
} // SelriFen
