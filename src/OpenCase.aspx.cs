/*
 * Opens a case for a session. The posted XML supplies the session ID and a case ID, and the case
 * ID must convert to a nonzero unsigned integer. The shared repository manager is then told to
 * open that case, and <OpenCaseOK/> is written on success. Every validation failure produces the
 * same 1600 parse error.
 */
using System;
using System.Collections;
using System.Data; //SqlClient
using System.Net; //HttpWebApp
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml; //XMLReaderSettings
using System.Net.Mime; //ContentType
using System.Runtime.InteropServices; //COMException

namespace SelriFen
{
    /// <summary>
    /// Summary description for OpenCase.
    /// </summary>
    public class OpenCase : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {
            ExpirePageImmediately();

            if (HttpMethod == "POST")
            {
                Hashtable xmlNodes = ParseXML();
                string sessionID = "";
                string strCaseID = "";
                uint caseID = 0;
                string errMsg = "";
                bool bStatus = true;

                if (bStatus) sessionID = GetHashtableString(xmlNodes, "SessionID", out bStatus);
                if (bStatus) strCaseID = GetHashtableString(xmlNodes, "CaseID", out bStatus);
                
                // The conversion runs even after an earlier lookup failed, and the bStatus check
                // below still rejects such a request.
                try
                {
                    // Convert.ToUInt32 returns 0 for a null string, which the next check rejects.
                    // "abc" throws FormatException and "-5" throws OverflowException, both caught
                    // below, while "17" gives 17.
                    caseID = Convert.ToUInt32(strCaseID);
                    if (caseID == 0)
                    {
                        errMsg += "<CaseIDEmpty/>";
                        bStatus = false;
                    }
                }
                catch
                {
                    errMsg += "<CaseIDEmpty/>";
                    bStatus = false;
                }

                if (!bStatus)
                {
                    ResponseError("1600", "Could not parse the incoming xml document");
                    return;
                }

                if (errMsg.Length > 0)
                {
                    ResponseError("1600", "Could not parse the incoming xml document");
                    return;
                }

                try
                {
                    Global.RasMgr.OpenCase(sessionID, caseID);

                    Response.Write("<OpenCaseOK/>");
                }
                catch (COMException ex)
                {
                    // Masking keeps the low 16 bits of the HRESULT, so 0x80070005 is reported as
                    // "5".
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
                ReportNotPostedToTheClient();
            }
        }
    } // class OpenCase
} // SelriFen
