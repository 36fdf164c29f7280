/*
 * Base class shared by the request pages. It sets no-cache headers and turns the posted XML body
 * into a flat Hashtable of named values. It offers lookups in that table with three different ways
 * of reporting a missing value, and it writes Error XML replies with status 299. Pages call
 * ExpirePageImmediately, then ParseXML, then the lookups, and finally either write their own OK
 * XML or call ResponseError.
 */
using System;
using System.Collections;

using System.Web;
using System.Xml;
using System.Net;


namespace SelriFen
{
	/// <summary>
	/// Summary description for LNRASPage.
	/// </summary>
	public class LNRASPage : System.Web.UI.Page
	{
		/// <summary>
		/// Error numbers are sent as text in the Number attribute: 87 for missing or malformed
		/// arguments, and 512 for unexpected failures through SendErrorResponse.
		/// </summary>
		public const string m_kstrArgumentException = "87";
		public const string m_kstrInternalErr = "512";
		
		public string HttpMethod
		{
			get { return Request.HttpMethod; }
		}


		public void ExpirePageImmediately()
		{
			Response.Expires = 0;
			Response.Cache.SetNoStore();
			Response.AppendHeader("Pragma", "no-cache");
		}

		public Hashtable ParseXML()
		{
			Hashtable colParameters = new Hashtable();
			XmlTextReader xmlReader = null;
			try
			{
			
				xmlReader = new XmlTextReader(System.Web.HttpContext.Current.Request.InputStream);
				// DTDs are refused and no resolver is set, so no external entity named in the body
				// is fetched.
				xmlReader.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
				xmlReader.XmlResolver = null;
				xmlReader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
			
				string strCurrNode = "";
				string strCurrText = "";

				while (xmlReader.Read())
				{
					switch (xmlReader.NodeType)
					{
						case System.Xml.XmlNodeType.Element:
							// Keys come from element names only, not paths. For example, <File
							// Type="img">12</File> yields "File Attributes Type"="img" and
							// "File"="12", and <AdminDB/> yields "AdminDB"="true".
							strCurrNode = xmlReader.Name;
						
							//get the attributes if any present
							if(xmlReader.AttributeCount>0)
							{
								xmlReader.MoveToFirstAttribute();
								do
								{
									colParameters.Add(strCurrNode + " Attributes " + xmlReader.Name, xmlReader.Value);
								}while(xmlReader.MoveToNextAttribute());
								xmlReader.MoveToElement();
							}
							//add the element itself if it's empty
							if(xmlReader.IsEmptyElement)
							{
								colParameters.Add(strCurrNode, "true");
								strCurrNode = "";
							}
							break;

						case System.Xml.XmlNodeType.Text:
							strCurrText = xmlReader.Value;
							break;

						case System.Xml.XmlNodeType.EndElement:
							strCurrNode = xmlReader.Name.Trim();				
							// The key gets the text of the last Text or CDATA node. A parent that
							// closes right after its children therefore gets "", as the root
							// element does. A repeated element name makes Add throw.
							colParameters.Add(strCurrNode, strCurrText);
							strCurrNode = "";
							strCurrText = "";
							break;
						case System.Xml.XmlNodeType.CDATA:
							strCurrText = xmlReader.Value;
							break;
						case System.Xml.XmlNodeType.EndEntity:
							break;
						case System.Xml.XmlNodeType.XmlDeclaration:
							break;
                            default:
                                break;
					}
				}
			}
			catch(Exception e)
			{			
				// On any failure, such as a duplicate key or malformed XML, the values already
				// added are kept and an ERROR entry with the message is added.
				colParameters.Add("ERROR", e.Message);		
			}
			finally
			{
				if(xmlReader!=null)xmlReader.Close();
			}
			return colParameters;
		}


		protected void ReportNotPostedToTheClient()
		{
			Response.StatusCode = Convert.ToInt32(HttpStatusCode.Forbidden);
		}

		protected void ReportIncompleteXMLRequest(string strMissingXMLTags)
		{
			Response.Write(string.Format("<IncompleteXML>{0}</IncompleteXML>", strMissingXMLTags));
		}

		protected void SendErrorResponse(string strError)
		{
			ResponseError(m_kstrInternalErr, strError);
		}

		// this is the most common error return version
		protected void ResponseError(string strErrorNumber, string strErrorText)
		{
			// Error replies use status 299, which lies in the 2xx range, with an ASCII body such
			// as <Error Number="1600">text</Error>.
			const int HTTP_ERROR_STATUS = 299;
			Response.StatusCode = HTTP_ERROR_STATUS; 
			Response.ContentType = "text/xml";
			XmlWriter xmlWriter = new XmlTextWriter(HttpContext.Current.Response.OutputStream, System.Text.Encoding.ASCII);		
			xmlWriter.WriteStartElement("Error");			
			xmlWriter.WriteAttributeString("Number",strErrorNumber);			
			xmlWriter.WriteString(strErrorText);
			xmlWriter.WriteEndElement();
			xmlWriter.Close();
		}

		// overloaded for calls where error text isn't listed
		protected void ResponseError(string strErrorNumber)
		{
			// Only 1600 has a built-in text. Any other number, such as DEVERROR, is sent with the
			// text "unknown".
			string strErrorText = "unknown";
			switch (strErrorNumber)
			{
				case "1600":
					strErrorText = "Could not parse the incoming xml document";
					break;
				default:
					break;
			}
			ResponseError(strErrorNumber, strErrorText);
		}

		// Returns string value of the hashtable passed in, given the key.
		// If the value isn't there, it returns an empty string.
		// pass by ref param is whether the key is there or not.
		protected string GetHashtableString(Hashtable hashtable, string strKey, out bool bContinue)
		{
			// For an absent key this returns "" and sets bContinue to false. A present key whose
			// value is "" still sets it to true.
			string strValue = "";
			// if it doesn't contain the value, bContinue is false
			bContinue = true;
			try
			{
				if(hashtable.Contains(strKey))
				{
					strValue = hashtable[strKey].ToString();
				}
				else
				{
					bContinue = false;
				}
			}
			catch
			{
				bContinue = false;
			}
			return strValue;
		}

		protected string GetHashtableStringEx(Hashtable hashtable, string strKey)
		{
			if(hashtable.Contains(strKey))
			{
				return hashtable[strKey].ToString();
			}
			else
			{
				// The ArgumentException names the key, and callers catch it and report error 87.
				throw new ArgumentException("Parameter not found.", strKey);
			}
		}

		protected string GetHashtableAttr(Hashtable hashTable, string strNode, string strAttr)
		{
			string strKey = strNode + " Attributes " + strAttr;
			return GetHashtableStringEx(hashTable, strKey);
		}


		protected string GetHashtableString(Hashtable hashtable, string strKey)
		{
			string strValue = "";
			try
			{
				if(hashtable.Contains(strKey))
				{
					strValue = hashtable[strKey].ToString();
				}
			}
			catch
			{
			}
			return strValue;
		}

	}
}
