/*
 * Handles a POST that starts building a report file as a task and returns the task ID in a
 * StartGetReportFileOK element. The values are read in a chain on bContinue, and the first missing
 * or non-numeric one gives error 1600. Any exception from the COM call gives error DEVERROR.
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
	/// Summary description for StartGetReportFile.
	/// </summary>
	public class StartGetReportFile :  LNRASPage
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
				string strOptionsFiltersXML = "";
				string strReportDelimitersXML = "";
				string strTaskID = "";
				string strFileTypeTxt = "";
				int iFileType = 0;
				bool bUseOutlineImages = false;
				bool bContinue = true;

				bool bDoAppend = false;

				if(bContinue)strSessionID = GetHashtableString(hashTable, "SessionID", out bContinue);
				if(bContinue)strReportGuid = GetHashtableString(hashTable, "ReportGuid", out bContinue);
				if(bContinue)strOptionsFiltersXML = GetHashtableString(hashTable, "OptionsFiltersXML", out bContinue);
				if(bContinue)strReportDelimitersXML = GetHashtableString(hashTable, "ReportDelimitersXML", out bContinue);
				if(bContinue)
				{
					strFileTypeTxt = GetHashtableString(hashTable, "FileType", out bContinue);
					// FileType must parse as an integer. A missing key yields "", which TryParse
					// rejects, and its result overwrites bContinue.
					bContinue = int.TryParse(strFileTypeTxt, out iFileType);
				}
				if(bContinue)
				{
					string strUseOutlineImagesFlag = GetHashtableString(hashTable, "UseOutlineImagesFlag", out bContinue);
					int iUseOutlineImages = 0;
					bContinue = int.TryParse(strUseOutlineImagesFlag, out iUseOutlineImages);
					// UseOutlineImagesFlag is required like FileType, and any nonzero value, such
					// as 1 or -1, means true.
					bUseOutlineImages = (iUseOutlineImages != 0); //needs to be boolean
				}
				if (bContinue)
				{
					bool bExists = true;
					string strDoAppend = GetHashtableString(hashTable, "DoAppend", out bExists);
					int iDoAppend = 0;
					// DoAppend is optional. When absent, iDoAppend stays 0 and appending is off;
					// when present but non-numeric, the request fails.
					if(bExists)
						bContinue = int.TryParse(strDoAppend, out iDoAppend);
					bDoAppend = (iDoAppend != 0); 
				}
				if(!bContinue)
				{
					ResponseError("1600");
					return;
				}						
				try
				{
					Response.ContentType = "text/xml";			
					// iFileType is cast to uint without a range check, so a posted -2 arrives as
					// 4294967294.
					Global.RasMgr.StartGetReportFile(strSessionID, strReportGuid, strOptionsFiltersXML, strReportDelimitersXML, (uint)iFileType, bUseOutlineImages, out strTaskID, bDoAppend);									
					Response.Write(string.Format("<StartGetReportFileOK><TaskID>{0}</TaskID></StartGetReportFileOK>", strTaskID));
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
