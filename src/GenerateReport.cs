/*
 * Handles a POST that starts report generation. It reads the session, report type, report GUID and
 * filter XML from the posted XML and passes them to Global.RasMgr.GenerateReport. The task ID that
 * call returns is sent back inside a GenerateReportOK element. Any exception from the call becomes
 * an Error element numbered DEVERROR.
 */
using System;
using LNRASComLib;

namespace SelriFen
{
	/// <summary>
	/// Summary description for GenerateReport.
	/// </summary>
	public class GenerateReport : LNRASPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			ExpirePageImmediately();
			if(Request.HttpMethod == "POST")
			{
				//parse the post-formatted xml
				System.Collections.Hashtable hashTable = ParseXML();

				string strSessionID = "";
				string strReportGuid = "";
				string strFiltersXML = "";
				string strReportTypeTxt = "";
				int iReportType = 0;
				bool bContinue = true;
				string strTaskID = "";
				
				if(bContinue)strSessionID = GetHashtableString(hashTable, "SessionID", out bContinue);
				if(bContinue)
				{
					strReportTypeTxt = GetHashtableString(hashTable, "ReportType", out bContinue);
					// TryParse overwrites bContinue, so an absent ReportType, read as an empty
					// string, also fails here and ends in error 1600.
					bContinue = int.TryParse(strReportTypeTxt, out iReportType);
				}
				if(bContinue)strReportGuid = GetHashtableString(hashTable, "ReportGuid", out bContinue);
				if(bContinue)strFiltersXML = GetHashtableString(hashTable, "OptionsFiltersXML", out bContinue);
				if(!bContinue)
				{
					ResponseError("1600");
					return;
				}						
				try
				{
					Response.ContentType = "text/xml";			
					// The int is cast to uint in an unchecked context, so a posted -1 reaches the
					// call as 4294967295.
					Global.RasMgr.GenerateReport(strSessionID, (uint)iReportType, strFiltersXML, ref strReportGuid, ref strTaskID);									
					Response.Write(string.Format("<GenerateReportOK><TaskID>{0}</TaskID></GenerateReportOK>", strTaskID));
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
