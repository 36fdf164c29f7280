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
	/// Summary description for CheckLnWebTaskProgress.
	/// </summary>
	public class CheckLnWebTaskProgress : LNRASPage
	{

		/// <summary>
		/// Reports the progress of a task identified by TaskID within the session. Both parameters
		/// must be present. The reply is &lt;TaskProgressOK&gt; with ProgressPercent and
		/// ProgressString, or an &lt;Error&gt; element.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			if(Request.HttpMethod == "POST")
			{
				ExpirePageImmediately();
				//parse the post-formatted xml
				Hashtable hashTable = ParseXML();

				bool bContinue = true;
				string strTextMissing = "";
				//read the parameters from the xml
				string strSessionID = GetHashtableString(hashTable, "SessionID", out bContinue);
				if(!bContinue)strTextMissing = "SessionID";
				string strTaskID = GetHashtableString(hashTable, "TaskID", out bContinue);
				// When both parameters are absent, this assignment replaces the earlier one, so
				// the reply names only TaskID.
				if(!bContinue)strTextMissing = "TaskID";
			
				if(strTextMissing=="")
				{
					uint iProgressPercent = 0;
					string strProgressString = null;
					try
					{
						Global.RasMgr.CheckLnWebTaskProgress(strSessionID, strTaskID, ref iProgressPercent, ref strProgressString);
						Response.Write(string.Format("<TaskProgressOK><ProgressPercent>{0}</ProgressPercent><ProgressString>{1}</ProgressString></TaskProgressOK>", iProgressPercent, strProgressString));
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
					strTextMissing = strTextMissing.Insert(0, "Invalid Parameters: ");
					ResponseError("1600", strTextMissing);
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
