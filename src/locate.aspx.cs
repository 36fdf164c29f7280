/*
 * Answers a locate request. The posted XML only has to contain a Locate node. The shared
 * repository manager then reports the repository's location, name, identity, version, certificate
 * and domain values through out parameters. These are written as a LocateOK XML document, with the
 * repository version built from its major and minor parts. The server's own major and minor
 * versions are written as fixed literals rather than taken from the manager.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml; //XMLReaderSettings
using System.Net.Mime; //ContentType
using System.Runtime.InteropServices; //COMException
using LNRASComLib; //IID

namespace SelriFen
{
    /// <summary>
    ///	This codebehind is called from the web service /WS/locate.aspx
    /// </summary>
    public class locate : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {
            ExpirePageImmediately();

            if (HttpMethod == "POST")
            {
                Hashtable xmlNodes = ParseXML();

                string repLoc   = "";
                string repName  = "";
                string repID    = "";
                uint   repVerMajor = 0;
                uint   repVerMinor = 0;
                string repCert  = "";
                string repDomain = "";
                string rasDomain = "";
                string rasDomainName = "";
                bool   bStatus = true;

                // Locate is required
                try
                {
                    // Only the presence of the key matters; its value is read and then discarded.
                    if (xmlNodes.Contains("Locate"))
                    {
                        // A key present with a null value makes ToString throw, and the catch
                        // below turns that into a rejected request.
                        string rasLocate = xmlNodes["Locate"].ToString(); // No use for this
                    }
                    else
                    {
                        bStatus = false;
                    }
                }
                catch (Exception)
                {
                    bStatus = false;
                }

                if (bStatus)
                {
                    try
                    {
                        Global.RasMgr.Locate(out repLoc, out repName, out repID, out repVerMajor, out repVerMinor, out repCert, out repDomain, out rasDomain, out rasDomainName);
                        // Major and minor are joined with a dot, so 4 and 12 give "4.12".
                        string repVer = String.Format("{0}.{1}", repVerMajor, repVerMinor);

                        // The document is written straight into the response stream in ASCII
                        // encoding.
                        XmlWriter writer = new XmlTextWriter(HttpContext.Current.Response.OutputStream, System.Text.Encoding.ASCII);
                        writer.WriteStartElement("LocateOK");
                            writer.WriteElementString("RepositoryLocation", repLoc);
                            writer.WriteElementString("RepositoryName", repName);
                            writer.WriteElementString("RepositoryIdentity", repID);
                            writer.WriteElementString("RepositoryVersion", repVer);
                            writer.WriteElementString("RepositoryCertificate", repCert);
                            writer.WriteElementString("RepositoryDomain", repDomain);
                            writer.WriteElementString("RASServerDomain", rasDomain);
                            writer.WriteElementString("RepositoryDomainName", rasDomainName);
                            writer.WriteElementString("RASMajorVersion", "3");
                            writer.WriteElementString("RASMinorVersion", "7");
                        writer.WriteEndElement();
                        // Close flushes the writer's buffered output, so the closing tags reach
                        // the client.
                        writer.Close();
                    }

                    catch (COMException ex)
                    {
                        // Masking keeps the low 16 bits of the HRESULT, so 0x80070005 is reported
                        // as "5".
                        int err = (ex.ErrorCode & 0xFFFF);
                        ResponseError(err.ToString(), ex.Message);
                    }
                    catch (ArgumentException ex)
                    {
                        ResponseError(m_kstrArgumentException, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        SendErrorResponse(ex.Message);
                    }
                }
                else
                {
                    ResponseError("1600", "Could not parse the incoming xml document");
                    return;
                }
            }
            else
            {
                ReportNotPostedToTheClient();
            }
        }
    } // class locate
} // SelriFen
