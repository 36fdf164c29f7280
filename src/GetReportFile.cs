/*
 * Handles a POST that downloads a report file. After SessionID, ReportGuid, TaskID and IsXML have
 * been read, Global.RasMgr.GetReportFile writes the file body through a stream wrapper over the
 * response. The download is always named Output.bin.
 */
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
	/// Summary description for GetReportFile.
	/// </summary>
	public class GetReportFile : LNRASPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			ExpirePageImmediately();
			if(Request.HttpMethod == "POST")
			{
				//parse the post-formatted xml
				Hashtable hashTable = ParseXML();

				string strSessionID = "";
				string strReportGuid = "";
				string strTaskID = "";
				bool bIsXML = false;
				string strOutputFileName = "Output.bin";
				
				bool bContinue = true;
				if(bContinue)strSessionID = GetHashtableString(hashTable, "SessionID", out bContinue);
				if(bContinue)strReportGuid = GetHashtableString(hashTable, "ReportGuid", out bContinue);
				if(bContinue)strTaskID = GetHashtableString(hashTable, "TaskID", out bContinue);
				if(bContinue)	{
					int iIsXML = 0;
					// IsXML must be present and must parse as an integer, because an absent key
					// yields an empty string that TryParse rejects. The value 0 means false.
					bContinue = int.TryParse(GetHashtableString(hashTable, "IsXML"), out iIsXML);
					bIsXML = (iIsXML != 0); //needs to be boolean
				}
				if(!bContinue)
				{
					ResponseError("1600");
					return;
				}

				try
				{
					// The headers are set before the COM call writes body bytes. Any exception
					// still produces Error XML numbered DEVERROR.
					Response.ContentType = "application/octet-stream";
					string strContentDisPos = string.Format("attachment; filename={0}", strOutputFileName);
					Response.AddHeader("Content-Disposition", strContentDisPos);
					
					IHttpResponseIStreamWrapper ostream = new IHttpResponseIStreamWrapper(HttpContext.Current.Response);
					Global.RasMgr.GetReportFile(ostream, strSessionID, strReportGuid, strTaskID, bIsXML);						
				}
				//catch any other exception
				catch(Exception ex)
				{
					ResponseError("DEVERROR", ex.Message);
				}
			}
			else
			{
				ReportNotPostedToTheClient();
			}
		}
	}
}
