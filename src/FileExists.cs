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
	/// Summary description for IsFiled.
	/// </summary>
	public class FileExists : LNRASPage
	{
		/// <summary>
		/// Asks whether a file of the given type exists and answers &lt;FileExistsOK&gt; with True
		/// or False, as produced by bool.ToString.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			ExpirePageImmediately();
			if(Request.HttpMethod == "POST")
			{
				//parse the post-formatted xml
				Hashtable hashTable = ParseXML();

				bool bContinue = true;
				string strMissingParam = "";
				//read the parameters from the xml
				string strSessionID = GetHashtableString(hashTable, "SessionID", out bContinue);
				if(!bContinue)strMissingParam = "SessionID";
				string strFile = GetHashtableString(hashTable, "File", out bContinue);
				// Names are appended with a leading space, so a missing File alone gives "Invalid
				// Parameters:  FileName" with two spaces.
				if(!bContinue)strMissingParam += " FileName";
				// The type comes from an attribute of the File element, e.g. <File
				// Type="x">name</File>.
				string strType = GetHashtableString(hashTable, "File Attributes Type", out bContinue);
				if(!bContinue)strMissingParam += " FileType";

				if(strMissingParam == "")
				{
					bool bExists = false;
					try
					{
						Global.RasMgr.FileExists(strSessionID, strFile, strType, ref bExists);
						Response.Write(string.Format("<FileExistsOK>{0}</FileExistsOK>", bExists.ToString()));
					}
					//catch the COM exception if one occurs from the LNRASComLib.
					catch(System.Runtime.InteropServices.COMException ex)
					{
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
					strMissingParam = strMissingParam.Insert(0, "Invalid Parameters: ");
					ResponseError("1600", strMissingParam);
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
