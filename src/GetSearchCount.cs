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
	/// Summary description for GetSearchCount.
	/// </summary>
	public class GetSearchCount : LNRASPage
	{
		/// <summary>
		/// Starts a task that counts search results for the given filters and returns its TaskID.
		/// SessionID, ReportGuid and OptionsFiltersXML are checked in that order, stopping at the
		/// first missing one.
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
				string strFilterXML = "";
				bool bContinue = true;
				string strTaskID = "";
				string strReportGuid = "";
				
				if(bContinue)strSessionID = GetHashtableString(hashTable, "SessionID", out bContinue);
				if(bContinue)strReportGuid = GetHashtableString(hashTable, "ReportGuid", out bContinue);
				if(bContinue)strFilterXML = GetHashtableString(hashTable, "OptionsFiltersXML", out bContinue);
				if(!bContinue)
				{
					ResponseError("1600");
					return;
				}
            
				try
				{	                    
					Response.ContentType = "text/xml";
					//calls the COM object that launches the task to count result sets from searching
					Global.RasMgr.GetSearchResultCount(strSessionID, strFilterXML, strReportGuid, ref strTaskID);						
					Response.Write(string.Format("<GetSearchCountOK><TaskID>{0}</TaskID></GetSearchCountOK>", strTaskID));					
				}
				//catch any other exception
				catch(Exception ex)
				{
					// Any failure is reported under DEVERROR with the exception message.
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
