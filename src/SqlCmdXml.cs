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
	/// Summary description for SqlCmd.
	/// </summary>
	public class SqlCmdXml : LNRASPage
	{
		/// <summary>
		/// Runs the Sql text through the COM call, which streams XML results to the response.
		/// SessionID, Sql and Hash are required.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			ExpirePageImmediately();
			if(Request.HttpMethod == "POST")
			{
				//parse the post-formatted xml
				Hashtable hashTable = ParseXML();

				string strSessionID = "";
				bool bIsAdminDB = false;
				string strSql = "";
				string strHash = "";
				bool bContinue = true;
				if(bContinue)strSessionID = GetHashtableString(hashTable, "SessionID", out bContinue);
				// AdminDB counts by presence alone: <AdminDB/> and <AdminDB>0</AdminDB> both
				// select the admin database.
				if(bContinue && hashTable.Contains("AdminDB"))
				{
					bIsAdminDB = true;
				}
				if(bContinue)strSql = GetHashtableString(hashTable, "Sql", out bContinue);
				if(bContinue)strHash = GetHashtableString(hashTable, "Hash", out bContinue);
				if(!bContinue)
				{
					ResponseError("1600", "Could not parse the incoming xml document");
					return;
				}
				try
				{
					IHttpResponseIStreamWrapper ostream = new IHttpResponseIStreamWrapper(HttpContext.Current.Response);
					Response.ContentType = "text/xml";
					Global.RasMgr.SqlCmdXml(ostream, strSessionID, bIsAdminDB, strSql, strHash);						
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
				ReportNotPostedToTheClient();
			}
		}
	}
}
