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
	/// Summary description for GetFileAnnotAttachment.
	/// </summary>
	public class GetFileAnnotAttachment : LNRASPage
	{
		/// <summary>
		/// Streams the annotation attachment named by FilePath as a download. SessionID and
		/// FilePath are required; Hash may be absent and is then sent as an empty string.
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
				string strSessionID = GetHashtableString(hashTable, "SessionID", out bContinue);
				if(!bContinue)strMissingParam = "SessionID";
				string strFilePath = GetHashtableString(hashTable, "FilePath", out bContinue);
				if(!bContinue)strMissingParam += " FilePath";
				string strHash = GetHashtableString(hashTable, "Hash");
				
				// hash is not required for this function.

				if(strMissingParam=="")
				{
					Response.ContentType = "application/octet-stream";
					string strContentDisPos = string.Format("attachment; filename={0}", strFilePath);
					Response.AddHeader("Content-Disposition", strContentDisPos);
					
					// Headers are set before the COM call writes the body through this wrapper. An
					// error reply afterwards sets status 299 and content type text/xml through
					// ResponseError.
					IHttpResponseIStreamWrapper ostream = new IHttpResponseIStreamWrapper(HttpContext.Current.Response);
					try
					{
						Global.RasMgr.GetAnnotationAttachmentFile(ostream, strSessionID, strFilePath, strHash);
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
