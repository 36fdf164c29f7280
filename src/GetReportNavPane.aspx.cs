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

                UInt64 i64SearchHilite = 0xB4B4B4;

                bool bStatus = true;
                bool bConflateFlag = false;
                bool bShowIssueNumbering = false;
                bool bExtractImageText = true;

                // Required Parameters
                if (bStatus) strSessionID = GetHashtableString(xmlNodes, "SessionID", out bStatus);
                if (bStatus) strReportGuid = GetHashtableString(xmlNodes, "ReportGuid", out bStatus);
                if (bStatus)
                {
                    string strIID = GetHashtableString(xmlNodes, "IssueId", out bStatus);
                    iIssueId = int.Parse(strIID);
                }
                if (bStatus)
                {
                    string strRType = GetHashtableString(xmlNodes, "ReportNavType", out bStatus);
                    iReportNavType = int.Parse(strRType);
                }
                if (bStatus)
                {
                    string strDT = GetHashtableString(xmlNodes, "DocumentType", out bStatus);
                    iDocumentType = int.Parse(strDT);
                }
                if (bStatus)
                {
                    string strDID = GetHashtableString(xmlNodes, "DocID", out bStatus);
                    iDocumentID = int.Parse(strDID);
                }
                if (bStatus)
                {
                    string strGI = GetHashtableString(xmlNodes, "GroupIndex", out bStatus);
                    iGroupIndex = int.Parse(strGI);
                }
                if (bStatus)
                {
                    string strAI = GetHashtableString(xmlNodes, "AnnotType", out bStatus);
                    iAnnotID = int.Parse(strAI);
                }
                if (bStatus)
                {
                    string strSIN = GetHashtableString(xmlNodes, "ShowIssueNumbering", out bStatus);
                    bShowIssueNumbering = (0 == int.Parse(strSIN)) ? false : true;
                }
                if (bStatus)
                    i64IssueHilite = UInt64.Parse(GetHashtableString(xmlNodes, "Colors Attributes Issue", out bStatus));
                if (bStatus)
                    i64AutoTagHilite = UInt64.Parse(GetHashtableString(xmlNodes, "Colors Attributes AutoTag", out bStatus));
                if (bStatus)
                    i64QuickMarkHilite = UInt64.Parse(GetHashtableString(xmlNodes, "Colors Attributes QuickMark", out bStatus));
                
                if (bStatus)
                {
                    bool bStatusOptional = true;
                    string strSearchHilite = GetHashtableString(xmlNodes, "Colors Attributes SearchHilite", out bStatusOptional);
                    if (bStatusOptional)
                    {
                        i64SearchHilite = UInt64.Parse(strSearchHilite);
                    }
                }

                // Required Parameters
                if (bStatus)
                {
                    bConflateFlag = (0 == int.Parse(GetHashtableStringEx(xmlNodes, "ConflateFlag"))) ? false : true;
                }

                // Optional Parameters
                if (bStatus)
                {
                    bool bStatusOptional = true;
                    string strShowIssueNumbering = GetHashtableString(xmlNodes, "Colors Attributes SearchHilite", out bStatusOptional);
                    if (bStatusOptional)
                        i64SearchHilite = UInt64.Parse(strShowIssueNumbering);
                }

                if (bStatus)
                {
                    bool extractTextOptional = true;
                    string strExtractText = GetHashtableString(xmlNodes, "ExtractImageText", out extractTextOptional);
                    if (extractTextOptional)
                    {
                        bExtractImageText = (0 == int.Parse(strExtractText)) ? false : true;
                    }
                }
                if (!bStatus)
                {
                    ResponseError("1600");
                    return;
                }

                IHttpResponseIStreamWrapper strm = new IHttpResponseIStreamWrapper(HttpContext.Current.Response);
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
