/*
 * Refreshes a session. The posted XML must supply a session ID, which the shared repository
 * manager touches, and an empty TouchSessionOK element is written on success. A missing session ID
 * yields error 1600. Failures from the call use the COM, argument and generic error responses.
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
    /// Summary description for TouchSession.
    /// </summary>
    public class TouchSession : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {
            ExpirePageImmediately();

            // Control is being oppened via the allowable POST method
            if (HttpMethod == "POST")
            {
                Hashtable xmlNodes = ParseXML();

                string strSessionID = "";
                string strResult    = "";
                bool bStatus = true;

                // Required Parameters
                if (bStatus) strSessionID = GetHashtableString(xmlNodes, "SessionID", out bStatus);

                if (bStatus)
                {
                    try
                    {
                         Global.RasMgr.TouchSession(strSessionID);
                         // strResult is set to the empty string, so the reply is always
                         // "<TouchSessionOK></TouchSessionOK>".
                         strResult = "";

                        Response.Write(String.Format("<TouchSessionOK>{0}</TouchSessionOK>", strResult));
                    }
                    catch (COMException ex)
                    {
                        // Masking keeps the low 16 bits of the HRESULT, so 0x80070005 is reported
                        // as "5".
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
                    ResponseError("1600", "Could not parse the incoming xml document");
                    return;
                }
            }
            else
            {
                ReportNotPostedToTheClient();
            }
        }
    } // class TouchSession
} // SelriFen
