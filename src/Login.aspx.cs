/*
 * Logs a user in. The posted XML must carry login, user, password, repository credential, client
 * application, access token and client machine nodes, read in that order and stopping at the first
 * failure. The shared repository manager checks them and returns a session ID and timeout through
 * ref arguments. These are written back as a small LoginOK XML document. COM errors report the low
 * 16 bits of their HRESULT, argument errors the page's argument code, and any other exception goes
 * to the generic error response.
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
using LNRASComLib;

namespace SelriFen
{
    /// <summary>
    /// This codebehind is called from the web service /WS/Login.aspx
    /// </summary>
    public class Login : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {
            ExpirePageImmediately();

            if (HttpMethod == "POST")
            {
                Hashtable xmlNodes = ParseXML();
                string loginFailure = "";
                string missingParams = "";
                string userID = "";
                string strPwd = "";
                string rasID = "";
                string rasPwd = "";
                string clientApp = "";
                string clientMachine = "";
                string sessionID = "";
                uint sessionTimeout = 0;
                bool bStatus = true;
                string argLogin = "";
                string accessToken = "";
                // The Login node is read first and only sets bStatus; its value is not passed on.
                argLogin = GetHashtableString(xmlNodes, "Login", out bStatus);
                if (bStatus) userID = GetHashtableString(xmlNodes, "UserID", out bStatus);
                if (bStatus) strPwd = GetHashtableString(xmlNodes, "Pwd", out bStatus);
                if (bStatus) rasID = GetHashtableString(xmlNodes, "RasID", out bStatus);
                if (bStatus) rasPwd = GetHashtableString(xmlNodes, "RasPwd", out bStatus);
                if (bStatus) clientApp = GetHashtableString(xmlNodes, "ClientApplication", out bStatus);
                if (bStatus) accessToken = GetHashtableString(xmlNodes, "AccessToken", out bStatus);
                if (bStatus) clientMachine = GetHashtableString(xmlNodes, "ClientMachine", out bStatus);

                if (!bStatus)
                {
                    ResponseError("1600", "Could not parse the incoming xml document");
                    return;
                }

                if (missingParams.Length > 0)
                {
                    ReportIncompleteXMLRequest(missingParams);
                    return;
                }

                if (loginFailure.Length > 0)
                {
                    string err = string.Format("<LoginFailure> {0} </LoginFailure>", loginFailure);
                    Response.Write(err);
                    return;
                }

                try
                {
                    // sessionID and sessionTimeout go in as "" and 0 and come back filled by the
                    // manager.
                    Global.RasMgr.Login(userID, strPwd, rasID, rasPwd, accessToken, clientApp, clientMachine, ref sessionID, ref sessionTimeout);

                    // The XML is written straight into the response stream as ASCII, for example
                    // <LoginOK><SessionID>…</SessionID><SessionTimeout>30</SessionTimeout></LoginOK>.
                    XmlWriter writer = new XmlTextWriter(HttpContext.Current.Response.OutputStream, System.Text.Encoding.ASCII);
                    writer.WriteStartElement("LoginOK");
                    writer.WriteElementString("SessionID", sessionID);
                    writer.WriteElementString("SessionTimeout", sessionTimeout.ToString());
                    writer.WriteEndElement();
                    // Close flushes the writer's buffered output into the response stream, so the
                    // closing tags reach the client.
                    writer.Close();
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
    } // class Login
} // SelriFen
