/*
 * Handles a POST that logs in with an existing session and returns a new one. The body must carry
 * a LoginUsingSessionID element plus SessionID, RasID, RasPwd, ClientApplication, AccessToken and
 * ClientMachine. Global.RasMgr.LoginUsingSessionId returns the new session ID and its timeout,
 * which are written out as a LoginUsingSessionIDOK document.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Xml;
using LNRASComLib;

namespace SelriFen
{
	/// <summary>
	/// Summary description for LoginUsingSessionId.
	/// </summary>
	public class LoginUsingSessionId : LNRASPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
			// Put user code to initialize the page here
			if(Request.HttpMethod == "POST")
			{
				Hashtable hashTable = ParseXML();	
                
				bool bContinue = true;
				// Only presence is checked here, and the value is discarded. ParseXML adds the
				// root element's name as a key when it closes, so a body with another root sets
				// bContinue to false and skips every later read.
				GetHashtableString(hashTable, "LoginUsingSessionID", out bContinue);
				
				string strSessionID = "";
				string strRasID = "";
				string strRasPwd = "";
				string strClientApplication = "";
				string strAccessToken = "";
				string strClientMachine = "";
				
				// The reads are chained on bContinue, so the first absent value leaves all later
				// ones empty and gives error 1600.
				if(bContinue)strSessionID = GetHashtableString(hashTable, "SessionID", out bContinue);
				if(bContinue)strRasID = GetHashtableString(hashTable, "RasID", out bContinue);
				if(bContinue)strRasPwd = GetHashtableString(hashTable, "RasPwd", out bContinue);
				if(bContinue)strClientApplication = GetHashtableString(hashTable, "ClientApplication", out bContinue);
				if(bContinue)strAccessToken = GetHashtableString(hashTable, "AccessToken", out bContinue);
				if(bContinue)strClientMachine = GetHashtableString(hashTable, "ClientMachine", out bContinue);

				if(!bContinue)
				{
					ResponseError("1600", "Could not parse the incoming xml document");
					return;
				}
				
				string strNewSessionId = null;
				uint iSessionTimeout = 0;
				
				try
				{
					Global.RasMgr.LoginUsingSessionId(strSessionID, strRasID, strRasPwd, strAccessToken, strClientApplication, strClientMachine, ref strNewSessionId, ref iSessionTimeout);												

					// now user the XML writer to formulate the xml response
					XmlWriter xmlWriter = new XmlTextWriter(HttpContext.Current.Response.OutputStream, System.Text.Encoding.ASCII);		
					// The reply is written as ASCII straight to the output stream, in the form
					// <LoginUsingSessionIDOK><SessionID>id</SessionID><SessionTimeout>n</SessionTimeout></LoginUsingSessionIDOK>.
					xmlWriter.WriteStartElement("LoginUsingSessionIDOK");
					{				
						xmlWriter.WriteElementString("SessionID", strNewSessionId);
						xmlWriter.WriteElementString("SessionTimeout", iSessionTimeout.ToString());
					}
					xmlWriter.WriteEndElement();
					xmlWriter.Close();
				}
				//catch the COM exception if one occurs from the LNRASComLib.
				catch(System.Runtime.InteropServices.COMException ex)
				{
					// Only the low 16 bits of the COM HRESULT are reported, so 0x800401F4 becomes
					// 500.
					int iError = ex.ErrorCode & 0x0000FFFF;
					ResponseError(iError.ToString(), ex.Message);
				}
				//catch an argument exception
				catch(ArgumentException ex)
				{
					ResponseError(m_kstrArgumentException, ex.Message);
				}
				//catch any other exception
				catch(Exception ex)
				{				
					SendErrorResponse(ex.Message);			
				}
			}
			else
			{
				ReportNotPostedToTheClient();
			}
		}
	}
}
