/*
 * Handles a POST that streams a stored file back as a download. SessionID, File, and the File
 * element's Type and GZip attributes are required, and the names of all the missing ones are
 * collected before the error reply. Hash is optional and becomes an empty string when absent. When
 * GZip is TRUE, a response filter compresses everything that Global.RasMgr.GetFile writes through
 * the stream wrapper.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using LNRASComLib;

using System.IO;
using Ionic.Zlib;

namespace SelriFen
{
	/// <summary>
	/// Summary description for GetImageFile.
	/// </summary>
	public class GetFile : LNRASPage
	{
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
				string strFile = GetHashtableString(hashTable, "File", out bContinue);
				if(!bContinue)strMissingParam += " File";
				string strFileType = GetHashtableString(hashTable, "File Attributes Type", out bContinue);
				// Each missing value appends its name, so a request without File and GZip gets the
				// text "Invalid Parameters:  File GZip".
				if(!bContinue)strMissingParam += " Type";

				// parameter GZip
				bool bGZip = false;
				string strGZip;
				strGZip = GetHashtableString(hashTable, "File Attributes GZip", out bContinue);
				if (bContinue) 
				{
					// ToUpper makes the comparison case-insensitive, so "true" and "True" both
					// enable compression, while any other text, including an empty one, leaves it
					// off.
					bGZip = (strGZip.ToUpper() == "TRUE");
				}
				else
				{
					strMissingParam += " GZip";
				}

				// optional parameter hash
				string strHash = GetHashtableString(hashTable, "Hash");

				if(strMissingParam=="")
				{
                    Response.ContentType = "application/octet-stream";
					string strContentDisPos = string.Format("attachment; filename={0}", strFile);
					Response.AddHeader("Content-Disposition", strContentDisPos);

					if (bGZip)
					{
						// The filter wraps the existing one and is set, together with the
						// Content-Encoding header, before GetFile writes any body bytes. bGZip is
						// also passed to GetFile.
						Response.Filter = new GZipStream(Response.Filter, Ionic.Zlib.CompressionMode.Compress);
						Response.AppendHeader("Content-Encoding", "gzip");
					}
					
					IHttpResponseIStreamWrapper ostream = new IHttpResponseIStreamWrapper(HttpContext.Current.Response);
					try
					{
						Global.RasMgr.GetFile(ostream, strSessionID, strFile, strFileType, strHash, bGZip);
					}
					//catch the COM exception if one occurs from the LNRASComLib.
					catch(System.Runtime.InteropServices.COMException ex)
					{
						// Only the low 16 bits of the COM HRESULT are reported, so 0x800401F4
						// gives 500.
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
