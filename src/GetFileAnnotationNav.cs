/*
 * Handles a POST for a file's annotation navigation data, which Global.RasMgr.GetFileAnnotationNav
 * writes as XML straight into the response through a stream wrapper. The checks are chained on
 * bContinue, so the first missing or malformed value skips the remaining checks and yields error
 * 1600. A failure inside the call yields error DEVERROR.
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
	/// Summary description for GetImageNavAnnotations.
	/// </summary>
	public class GetFileAnnotationNav : LNRASPage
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
				string strFile = "";
				string strType = "";
				int	iImageID = 0;
				string strTempDir = "";		
				bool bContinue = true;
				bool bExtractImageText = true;

				if(bContinue)strSessionID = GetHashtableString(hashTable, "SessionID", out bContinue);
				if(bContinue)strFile = GetHashtableString(hashTable, "File", out bContinue);
				if(bContinue)
				{
					// A File value that contains a dot or a backslash is refused, so both "a.tif"
					// and "dir\x" give error 1600.
					if(strFile.Contains(".") || strFile.Contains(@"\"))
						bContinue = false;
				}
				if(bContinue)strType = GetHashtableString(hashTable, "File Attributes Type", out bContinue);
				// The ID attribute is read without the out flag. An absent attribute gives an
				// empty string, which TryParse rejects.
				if(bContinue)bContinue = int.TryParse(GetHashtableString(hashTable, "File Attributes ID"), out iImageID);
				if(bContinue)
				{
					string strExtractImageText;
					bool bExists = true;
					// ExtractImageText is optional and defaults to true. When present it must be
					// an integer, and 0 means false.
					strExtractImageText = GetHashtableString(hashTable, "ExtractImageText", out bExists);
					if(bExists)
					{	
						int iExtractImageText = 0;
						bContinue = int.TryParse(strExtractImageText, out iExtractImageText);
						bExtractImageText = (iExtractImageText != 0); 
					}
				}
				if(!bContinue)
				{
					ResponseError("1600");
					return;
				}

				IHttpResponseIStreamWrapper ostream = new IHttpResponseIStreamWrapper(HttpContext.Current.Response);

				try
				{
					Response.ContentType = "text/xml";
					Global.RasMgr.GetFileAnnotationNav( ostream, strSessionID, iImageID, strFile, strType, strTempDir, bExtractImageText);
				}
				// catch any other exception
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
