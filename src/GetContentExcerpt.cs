/*
 * Handles a POST that asks for an excerpt of a file's content. Required values are read with
 * GetHashtableStringEx and GetHashtableAttr, which throw ArgumentException when a value is
 * missing. Numbers go through int.Parse, which throws FormatException, so any bad input jumps to a
 * catch that answers with error 87. The COM call receives a stream wrapper over the response and
 * may rewrite the four Raw location values. It returns an image flag, citations and RTF text,
 * which are then written out as a GetContentExcerptOK document.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Xml;
using LNRASComLib;


namespace SelriFen
{
	/// <summary>
	/// Summary description for GetContentExcerpt.
	/// </summary>
	public class GetContentExcerpt : LNRASPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
			if(Request.HttpMethod == "POST")
			{
				//parse the post-formatted xml
				Hashtable hashTable = ParseXML();          

				//this stuff is needed for the COM call to write output back
				IHttpResponseIStreamWrapper ostream = new IHttpResponseIStreamWrapper(Response);

				try
				{
					//get string params	
					string strSessionID = GetHashtableStringEx(hashTable, "SessionID");
					// The File element's text must be an integer. Its Type attribute is read from
					// the key "File Attributes Type", which ParseXML builds from the element and
					// attribute names.
					int iFileID = int.Parse(GetHashtableStringEx(hashTable, "File"));
                    string strFileType = GetHashtableAttr(hashTable, "File", "Type");
					//get the poorly named raw coordinates
					int iRaw1 = int.Parse(GetHashtableAttr(hashTable, "Loc", "Raw1"));
					int iRaw2 = int.Parse(GetHashtableAttr(hashTable, "Loc", "Raw2"));
					int iRaw3 = int.Parse(GetHashtableAttr(hashTable, "Loc", "Raw3"));
					int iRaw4 = int.Parse(GetHashtableAttr(hashTable, "Loc", "Raw4"));
					int iDispLoc = int.Parse(GetHashtableAttr(hashTable, "Loc", "DispLoc"));
					int iAnnotationID = int.Parse(GetHashtableStringEx(hashTable, "AnnotID"));
		
					// Flags are posted as integers, and any nonzero value, such as 2 or -1, counts
					// as true.
					bool bUseLineBreaks = (int.Parse(GetHashtableStringEx(hashTable, "LineBreaks")) != 0); //needs to be boolean
					bool bUseParaFormatting = (int.Parse(GetHashtableStringEx(hashTable, "Outline")) != 0); //needs to be boolean
					string strReportOptionsXML = GetHashtableStringEx(hashTable, "ReportOptionsXML");
					int iPageLineNumStyle = int.Parse(GetHashtableStringEx(hashTable, "PageLineNumStyle"));
					bool bIncludeSource = (int.Parse(GetHashtableStringEx(hashTable, "IncludeSource")) != 0); //needs to be boolean
					//production (v2.1) param
					bool bIsSmartTag = (int.Parse(GetHashtableStringEx(hashTable, "IsSmartTag")) != 0); //needs to be boolean

					bool bExists = false;
					// OCRContentSlice is the only optional value here: when absent, iOcrSlice
					// stays 1, and when present it must parse as an integer.
					string strOCRContentSlice = GetHashtableString(hashTable, "OCRContentSlice", out bExists);
					//single pass param
					int iOcrSlice = 1;
					if(bExists)
					{
						iOcrSlice = int.Parse(strOCRContentSlice);
					}

					//local - the return variable ;)
					bool bExcerptIsImage = false;
					string strImageTitle = "";
					string strDocLevelIssueFiledCitation = "";
					string strImageCitation = "";
					string strTextExcerptRTF = "";
										
					//try the COM call to RAS
					Global.RasMgr.GetContentExcerpt_35(ostream
						, strSessionID
						, iFileID
						, strFileType
						, ref iRaw1
						, ref iRaw2
						, ref iRaw3
						, ref iRaw4
						, iDispLoc
						, iAnnotationID
						, strReportOptionsXML
						, bUseLineBreaks
						, bUseParaFormatting
						, iPageLineNumStyle
						, bIncludeSource
						, bIsSmartTag
						, iOcrSlice
						, /* out: */ out bExcerptIsImage
						, out strImageTitle
						, out strDocLevelIssueFiledCitation
						, out strImageCitation
						, out strTextExcerptRTF
						);
                                        
					// The XML is written as ASCII straight to the response output stream, after
					// whatever the COM call wrote through the stream wrapper.
					XmlWriter xmlWriter = new XmlTextWriter(HttpContext.Current.Response.OutputStream, System.Text.Encoding.ASCII);		
					xmlWriter.WriteStartElement("GetContentExcerptOK");
				{
					xmlWriter.WriteElementString("IsImage", bExcerptIsImage ? "true" : "false");
					xmlWriter.WriteElementString("Title", strImageTitle);
					xmlWriter.WriteElementString("DocLevelIssueCitation", strDocLevelIssueFiledCitation);
					xmlWriter.WriteElementString("Citation", strImageCitation);
					
					// The Loc attributes echo the Raw values as they stand after the COM call,
					// which received them by ref and may have changed them.
					xmlWriter.WriteStartElement("Loc");
					{				
						xmlWriter.WriteAttributeString("Raw1", iRaw1.ToString());
						xmlWriter.WriteAttributeString("Raw2", iRaw2.ToString());
						xmlWriter.WriteAttributeString("Raw3", iRaw3.ToString());
						xmlWriter.WriteAttributeString("Raw4", iRaw4.ToString());
					}
					xmlWriter.WriteEndElement();
					xmlWriter.WriteStartElement("TextExcerpt");
					{				
                        // The RTF text goes into a CDATA section, so characters such as < and & in
                        // it are written without entity escaping.
                        xmlWriter.WriteCData(strTextExcerptRTF);
					}
					xmlWriter.WriteEndElement();
				}
					xmlWriter.WriteEndElement();
					// Closing the writer flushes the buffered XML into the response stream.
					xmlWriter.Close();
				}
				//catch the COM exception if one occurs from the LNRASComLib.
				catch(System.Runtime.InteropServices.COMException ex)
				{
					int iError = ex.ErrorCode & 0x0000FFFF;
					// Only the low 16 bits of the HRESULT are sent, so for example 0x800401F4
					// becomes 500.
					ResponseError(iError.ToString(), ex.Message);
				}
				//catch an argument exception
				catch(ArgumentException ex)
				{
					ResponseError(m_kstrArgumentException, ex.Message);
				}
				//catch a parameter that is not a number
				catch(FormatException ex)
				{
					// A non-numeric parameter gets the same error number, 87, as a missing one.
					ResponseError(m_kstrArgumentException, ex.Message);
				}
					
			}
			else
			{
				ReportNotPostedToTheClient();
			}
		}
	}
}
