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
	/// Summary description for FindSession.
	/// </summary>
	public class FindSession : LNRASPage
	{
		/// <summary>
		/// Looks up the user and case attached to a session ID and writes &lt;FindSessionOK&gt;
		/// with UserId and CaseId children.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
			// Put user code to initialize the page here
			if(Request.HttpMethod == "POST")
			{
				//parse the post-formatted xml
				Hashtable hashTable = ParseXML();

				bool bContinue = true;
				//read the parameters from the xml
				string strSessionID = GetHashtableString(hashTable, "SessionID", out bContinue);

				if(bContinue)
				{
					uint iUserId = 0;
					uint iCaseId = 0;

					try
					{
						Global.RasMgr.FindSession(strSessionID, ref iUserId, ref iCaseId);

						// The writer goes straight to the response stream in ASCII. Close flushes
						// it and also closes that stream, so nothing can be written after it.
						XmlWriter xmlWriter = new XmlTextWriter(HttpContext.Current.Response.OutputStream, System.Text.Encoding.ASCII);		
						xmlWriter.WriteStartElement("FindSessionOK");
						{
							xmlWriter.WriteElementString("UserId", iUserId.ToString());
							xmlWriter.WriteElementString("CaseId", iCaseId.ToString());
						}
						xmlWriter.WriteEndElement();
						xmlWriter.Close();					
					}
					//catch the COM exception if one occurs from the LNRASComLib.
					catch(System.Runtime.InteropServices.COMException ex)
					{
						// Keeps the low 16 bits of the HRESULT, e.g. 0x80040201 gives 513.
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
					//error response 
					ResponseError("1600");
					return;
				}
			}
			else
			{
				ReportNotPostedToTheClient();
			}
		}
	}
}
