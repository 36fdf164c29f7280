using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


using LNRASComLib;

namespace SelriFen
{
	/// <summary>
	/// Summary description for CloseCase.
	/// </summary>
	public class CloseCase : LNRASPage
	{
		/// <summary>
		/// Closes the case for the given session and answers &lt;CloseCaseOK/&gt;. A missing
		/// SessionID yields error 1600 with a fixed message rather than the parameter name.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
			// Put user code to initialize the page here
			if(Request.HttpMethod == "POST")
			{
				//parse the post-formatted xml
				Hashtable hashTable = ParseXML();

				string strSessionID = "";
				bool bContinue = true;
				if(bContinue)strSessionID = GetHashtableString(hashTable, "SessionID", out bContinue);
				
				if(bContinue)
				{
					try
					{					
						Global.RasMgr.CloseCase(strSessionID);
						Response.Write("<CloseCaseOK/>");
					}
					//catch the COM exception if one occurs from the LNRASComLib.
					catch(System.Runtime.InteropServices.COMException ex)
					{
						// Only the low 16 bits of the HRESULT are sent as the error number.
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
					ResponseError("1600", "Could not parse the incoming xml document");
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
