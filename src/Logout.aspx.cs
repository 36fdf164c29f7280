/*
 * Ends a session. The posted XML must supply a session ID, which is handed to the shared
 * repository manager, and a <LogoutOK/> element is written on success. A missing session ID gives
 * error 1600. Repository failures go through the same COM, argument and generic error responses as
 * the other session pages.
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
    /// This codebehind is called from the web service /WS/Logout.aspx
    /// </summary>
    public class Logout : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {
            ExpirePageImmediately();

            if (HttpMethod == "POST")
            {
                Hashtable xmlNodes = ParseXML();
                string sessionID = "";
                bool bStatus = true;
                sessionID = GetHashtableString(xmlNodes, "SessionID", out bStatus);

                if (bStatus)
                {
                    try
                    {
                        Global.RasMgr.Logout(sessionID);
                        // Written only if Logout returned without throwing.
                        Response.Write("<LogoutOK/>");
                    }
                    catch (COMException ex)
                    {
                        // Masking keeps the low 16 bits of the HRESULT, so 0x800A000D is reported
                        // as "13".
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
    } // class Logout
} // SelriFen
