/*
 * Starts a search index update. The posted XML must supply a session ID, and the shared repository
 * manager returns a task ID through a ref argument. That task ID is written inside an
 * UpdateSearchIndexOK element. A missing session ID is reported as error 1600 with the text
 * "Invalid Parameters: SessionID".
 */
using System;
using System.Net; //HttpWebApp
using System.Collections; //Hashtable
using System.Xml; //XMLReaderSettings

namespace SelriFen
{
    /// <summary>
    /// Summary description for UpdateSearchIndex.
    /// </summary>
    public class UpdateSearchIndex : LNRASPage
    {
        protected void Page_Load(Object sender, EventArgs e)
        {
            ExpirePageImmediately();

            // Control is being oppened via the allowable POST method
            if (HttpMethod == "POST")
            {
                    Hashtable xmlNodes = ParseXML();

                    string strSessionID = "";
                    bool bStatus = true;
                    string errMsg = "";

                    // Required Parameters
                    if (bStatus) strSessionID = GetHashtableString(xmlNodes, "SessionID", out bStatus);
                    // errMsg collects the name of the missing parameter, and its emptiness alone
                    // decides whether the repository is called.
                    if (!bStatus)
                        errMsg = "SessionID";

                    // Don't do anything if we have missing required parameters
                    if (errMsg == "")
                    {
                        // Starts as null, and if the manager leaves it null, String.Format renders
                        // it as an empty string, giving
                        // "<UpdateSearchIndexOK></UpdateSearchIndexOK>".
                        string taskID = null;
                        try
                        {
                            Global.RasMgr.UpdateSearchIndex(strSessionID, ref taskID);
                            Response.Write(String.Format("<UpdateSearchIndexOK>{0}</UpdateSearchIndexOK>", taskID));
                        }
                        catch (System.Runtime.InteropServices.COMException ex)
                        {
                            // Masking keeps the low 16 bits of the HRESULT, so 0x80070005 is
                            // reported as "5".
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
                        // Prefixes the missing name, turning "SessionID" into "Invalid Parameters:
                        // SessionID".
                        errMsg = errMsg.Insert(0, "Invalid Parameters: ");
                        ResponseError("1600", errMsg);
                        return;
                    }
            }
            else
            {
                ReportNotPostedToTheClient();
            }
        }
    } // class UpdateSearchIndex
} // SelriFen
