/*
 * Runs a SQL command through the repository. The posted XML must hold the session ID, the SQL text
 * and a hash, and may hold an AdminDB node. The shared repository manager streams the result into
 * the response through the client-aware wrapper, and the content type is then set to octet-stream.
 * The response is flushed whether the call succeeded or an error was written.
 */
using System;
using System.Net; //HttpWebApp
using System.Collections;
using System.Data; //SqlClient
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Net.Mime; //ContentType
using System.Runtime.InteropServices; //COMException
using LNRASComLib; //IID

namespace SelriFen
{
    /// <summary>
    /// This codebehind is called from the web service /WS/sqlcmd.aspx
    /// </summary>
    public class SqlCmd : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {
            ExpirePageImmediately();

            // Control is being oppened via the allowable POST method
            if (HttpMethod == "POST")
            {
                Hashtable xmlNodes = ParseXML();

                string strSessionID = "";
                bool bAdminDB = false;
                string strSql = "";
                string strHash = "";
                bool bStatus = true;

                // Required Parameters
                if (bStatus) strSessionID = GetHashtableString(xmlNodes, "SessionID", out bStatus);
                // Only the presence of AdminDB matters: any value, even "false" or "0", sets the
                // admin database flag.
                if (bStatus && xmlNodes.Contains("AdminDB"))
                {
                    bAdminDB = true;
                }
                if (bStatus) strSql = GetHashtableString(xmlNodes, "Sql", out bStatus);

                // The hash is required like the session and SQL text, so its absence fails the
                // request with 1600.
                if (bStatus) strHash = GetHashtableString(xmlNodes, "Hash", out bStatus);


                if (!bStatus)
                {
                    ResponseError("1600", "Could not parse the incoming xml document");
                    return;
                }

                try
                {
                    IHttpResponseIStreamWrapper strm = new IHttpResponseIStreamWrapper(HttpContext.Current.Response);
                    Global.RasMgr.SqlCmd(
                        strm,
                        strSessionID,
                        bAdminDB,
                        strSql,
                        strHash
                        );
                    // Set the Content Type
                    Response.ContentType = "application/octet-stream";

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

                // Runs after both the success and the error paths, pushing buffered output to the
                // client before the page finishes.
                Response.Flush();
            }
            else
            {
                ReportNotPostedToTheClient();
            }
        }
    }
} // SelriFen
