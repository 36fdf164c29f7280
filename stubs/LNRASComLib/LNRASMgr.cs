// Stand-in for the repository server's COM library LNRASComLib (not the real library):
// the repository manager, over a SQLite repository (see stubs/Repository), with the members the pages call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Mono.Data.Sqlite;

namespace LNRASComLib
{
    public class LNRASMgr
    {
        private const int E_ACCESSDENIED = unchecked((int)0x80070005);
        private const int E_FILENOTFOUND = unchecked((int)0x80070002);
        private const int ERROR_NO_CASE_OPEN = unchecked((int)0x8007139F);
        private const uint m_kiSessionTimeout = 20; // minutes

        private class Session
        {
            public uint iUserId;
            public uint iCaseId;
            public DateTime dtTouched = DateTime.Now;
        }

        private Dictionary<string, Session> m_colSessions = new Dictionary<string, Session>();

        private class LnWebTask
        {
            public uint iPercent;
            public string strProgress;
            public string strOutputFile;
        }

        private Dictionary<string, LnWebTask> m_colTasks = new Dictionary<string, LnWebTask>();

        private string m_strRepositoryLocation = "";
        private string m_strRepositoryDBName = "";
        private string m_strReportPath = "";

        // a path as the configuration gives it: '\' becomes '/', a relative path is taken from the web root
        private static string ResolvePath(string strPath)
        {
            strPath = strPath.Replace('\\', '/');
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strPath);
        }

        private SqliteConnection OpenAdminDB()
        {
            SqliteConnection oConn = new SqliteConnection("Data Source=" + Path.Combine(m_strRepositoryLocation, m_strRepositoryDBName));
            oConn.Open();
            return oConn;
        }

        // the session of that id, refused with 5 when it is unknown or untouched for longer than its timeout
        private Session GetSession(string strSessionID)
        {
            Session oSession;
            if (!m_colSessions.TryGetValue(strSessionID, out oSession))
                throw new COMException("Unknown session", E_ACCESSDENIED);
            if (DateTime.Now - oSession.dtTouched > TimeSpan.FromMinutes(m_kiSessionTimeout))
            {
                m_colSessions.Remove(strSessionID);
                throw new COMException("The session has expired", E_ACCESSDENIED);
            }
            return oSession;
        }

        private string NewSession(uint iUserId, ref uint iSessionTimeout)
        {
            string strSessionID = Guid.NewGuid().ToString();
            m_colSessions[strSessionID] = new Session { iUserId = iUserId };
            iSessionTimeout = m_kiSessionTimeout;
            return strSessionID;
        }

        // the folder of the session's open case, refused with 5023 when none is open
        private string GetCaseFolder(string strSessionID)
        {
            uint iCaseId = GetSession(strSessionID).iCaseId;
            if (iCaseId == 0)
                throw new COMException("No case is open", ERROR_NO_CASE_OPEN);
            return Path.Combine(m_strRepositoryLocation, iCaseId.ToString());
        }

        // a file of the open case: <case>/<Type>/<File>
        private string GetCaseFile(string strSessionID, string strType, string strFile)
        {
            return Path.Combine(GetCaseFolder(strSessionID), strType, strFile);
        }

        private SqliteConnection OpenCaseDB(string strSessionID)
        {
            SqliteConnection oConn = new SqliteConnection("Data Source=" + Path.Combine(GetCaseFolder(strSessionID), "Case.db"));
            oConn.Open();
            return oConn;
        }

        private static void WriteText(IStream oStream, string strText)
        {
            byte[] abText = new UTF8Encoding(false).GetBytes(strText);
            oStream.Write(abText, abText.Length, IntPtr.Zero);
        }

        // the command's rows as <strElement><Row Column="value" .../></strElement>
        private static XElement RowsXml(SqliteCommand oCmd, string strElement)
        {
            XElement oRows = new XElement(strElement);
            using (SqliteDataReader oReader = oCmd.ExecuteReader())
            {
                while (oReader.Read())
                    oRows.Add(new XElement("Row", Enumerable.Range(0, oReader.FieldCount).Select(i =>
                        new XAttribute(XmlConvert.EncodeLocalName(oReader.GetName(i)), Convert.ToString(oReader.GetValue(i), CultureInfo.InvariantCulture)))));
            }
            return oRows;
        }

        private static void WriteXml(IStream oStream, XElement oXml)
        {
            WriteText(oStream, oXml.ToString(SaveOptions.DisableFormatting));
        }

        // the rows of a case DB query with one parameter, @Value, as <strElement>
        private void WriteCaseRows(IStream oStream, string strSessionID, string strSql, object oValue, string strElement)
        {
            using (SqliteConnection oConn = OpenCaseDB(strSessionID))
            using (SqliteCommand oCmd = new SqliteCommand(strSql, oConn))
            {
                oCmd.Parameters.AddWithValue("@Value", oValue);
                WriteXml(oStream, RowsXml(oCmd, strElement));
            }
        }

        // the work runs in the call, so a task is done when it is made
        private string NewTask(string strProgress, string strOutputFile)
        {
            string strTaskID = Guid.NewGuid().ToString();
            m_colTasks[strTaskID] = new LnWebTask { iPercent = 100, strProgress = strProgress, strOutputFile = strOutputFile };
            return strTaskID;
        }

        private LnWebTask GetTask(string strSessionID, string strTaskID)
        {
            GetSession(strSessionID);
            LnWebTask oTask;
            if (!m_colTasks.TryGetValue(strTaskID, out oTask))
                throw new COMException("Unknown task", E_FILENOTFOUND);
            return oTask;
        }

        // fills the case's SearchIndex with the text of every file of the case (Type/File)
        private string IndexCase(string strSessionID)
        {
            string strCaseFolder = GetCaseFolder(strSessionID);
            using (SqliteConnection oConn = OpenCaseDB(strSessionID))
            {
                new SqliteCommand("CREATE VIRTUAL TABLE IF NOT EXISTS SearchIndex USING fts4(File, Text); DELETE FROM SearchIndex", oConn).ExecuteNonQuery();
                foreach (string strTypeFolder in Directory.GetDirectories(strCaseFolder))
                    foreach (string strPath in Directory.GetFiles(strTypeFolder))
                        using (SqliteCommand oCmd = new SqliteCommand("INSERT INTO SearchIndex(File, Text) VALUES(@File, @Text)", oConn))
                        {
                            oCmd.Parameters.AddWithValue("@File", Path.GetFileName(strTypeFolder) + "/" + Path.GetFileName(strPath));
                            oCmd.Parameters.AddWithValue("@Text", File.ReadAllText(strPath));
                            oCmd.ExecuteNonQuery();
                        }
            }
            return strCaseFolder;
        }

        // the rows of a report that GenerateReport wrote, 2 when there is none
        private XElement LoadReport(string strSessionID, string strReportGuid)
        {
            GetSession(strSessionID);
            string strPath = Path.Combine(m_strReportPath, strReportGuid + ".xml");
            if (!File.Exists(strPath))
                throw new COMException("Unknown report: " + strReportGuid, E_FILENOTFOUND);
            return XElement.Load(strPath);
        }

        // writes the file's bytes to the stream, 2 when it is not there
        private static void WriteFile(IStream oStream, string strPath)
        {
            if (!File.Exists(strPath))
                throw new COMException("File not found: " + Path.GetFileName(strPath), E_FILENOTFOUND);
            byte[] abFile = File.ReadAllBytes(strPath);
            oStream.Write(abFile, abFile.Length, IntPtr.Zero);
        }

        private static void ReadAll(IStream oStream, Stream oTarget)
        {
            byte[] abBuffer = new byte[65536];
            IntPtr pcbRead = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                int iRead;
                do
                {
                    oStream.Read(abBuffer, abBuffer.Length, pcbRead);
                    iRead = Marshal.ReadInt32(pcbRead);
                    oTarget.Write(abBuffer, 0, iRead);
                } while (iRead > 0);
            }
            finally
            {
                Marshal.FreeHGlobal(pcbRead);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetRASConfigEx(string strRepositoryLocation, string strRepositoryDBName, string strTempPath, string strLogFile,
            string strLogLevelFile, string strNoiseWordsFile, string strReportPath, string strUserName, bool bExtractTextForImages)
        {
            m_strRepositoryLocation = ResolvePath(strRepositoryLocation);
            m_strRepositoryDBName = strRepositoryDBName;
            m_strReportPath = ResolvePath(strReportPath);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Locate(out string strLocation, out string strName, out string strIdentity, out uint iVersionMajor, out uint iVersionMinor,
            out string strCertificate, out string strDomain, out string strRasDomain, out string strDomainName)
        {
            using (SqliteConnection oConn = OpenAdminDB())
            using (SqliteCommand oCmd = new SqliteCommand("SELECT Name, Identity, VersionMajor, VersionMinor, Certificate, Domain, DomainName FROM Repository", oConn))
            using (SqliteDataReader oReader = oCmd.ExecuteReader())
            {
                if (!oReader.Read())
                    throw new COMException("The repository has no Repository row", E_FILENOTFOUND);
                strLocation = m_strRepositoryLocation;
                strName = oReader.GetString(0);
                strIdentity = oReader.GetString(1);
                iVersionMajor = (uint)oReader.GetInt64(2);
                iVersionMinor = (uint)oReader.GetInt64(3);
                strCertificate = oReader.GetString(4);
                strDomain = oReader.GetString(5);
                strDomainName = oReader.GetString(6);
                strRasDomain = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Login(string strUserID, string strPwd, string strRasID, string strRasPwd, string strAccessToken, string strClientApp,
            string strClientMachine, ref string strSessionID, ref uint iSessionTimeout)
        {
            using (SqliteConnection oConn = OpenAdminDB())
            using (SqliteCommand oCmd = new SqliteCommand("SELECT UserId FROM Users WHERE LoginName = @LoginName AND Password = @Password", oConn))
            {
                oCmd.Parameters.AddWithValue("@LoginName", strUserID);
                oCmd.Parameters.AddWithValue("@Password", strPwd);
                object oUserId = oCmd.ExecuteScalar();
                if (oUserId == null)
                    throw new COMException("Wrong user name or password", E_ACCESSDENIED);
                strSessionID = NewSession((uint)(long)oUserId, ref iSessionTimeout);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void LoginUsingSessionId(string strSessionID, string strRasID, string strRasPwd, string strAccessToken, string strClientApp,
            string strClientMachine, ref string strNewSessionID, ref uint iSessionTimeout)
        {
            strNewSessionID = NewSession(GetSession(strSessionID).iUserId, ref iSessionTimeout);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Logout(string strSessionID)
        {
            GetSession(strSessionID);
            m_colSessions.Remove(strSessionID);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void FindSession(string strSessionID, ref uint iUserId, ref uint iCaseId)
        {
            Session oSession = GetSession(strSessionID);
            iUserId = oSession.iUserId;
            iCaseId = oSession.iCaseId;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void TouchSession(string strSessionID)
        {
            GetSession(strSessionID).dtTouched = DateTime.Now;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void OpenCase(string strSessionID, uint iCaseID)
        {
            Session oSession = GetSession(strSessionID);
            using (SqliteConnection oConn = OpenAdminDB())
            using (SqliteCommand oCmd = new SqliteCommand("SELECT COUNT(*) FROM Cases WHERE CaseId = @CaseId", oConn))
            {
                oCmd.Parameters.AddWithValue("@CaseId", (long)iCaseID);
                if ((long)oCmd.ExecuteScalar() == 0)
                    throw new COMException("No such case", E_FILENOTFOUND);
            }
            oSession.iCaseId = iCaseID;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CloseCase(string strSessionID)
        {
            GetSession(strSessionID).iCaseId = 0;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void PutFile(IStream oStream, string strSessionID, string strFile, string strType, string strHash, bool bZipped)
        {
            string strPath = GetCaseFile(strSessionID, strType, strFile);
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            // a gzip body (bZipped) comes through the page's request filter already unzipped
            using (FileStream oFile = File.Create(strPath))
                ReadAll(oStream, oFile);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetFile(IStream oStream, string strSessionID, string strFile, string strType, string strHash, bool bGZip)
        {
            WriteFile(oStream, GetCaseFile(strSessionID, strType, strFile));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void FileExists(string strSessionID, string strFile, string strType, ref bool bExists)
        {
            bExists = File.Exists(GetCaseFile(strSessionID, strType, strFile));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveFile(string strSessionID, string strFile, string strType)
        {
            string strPath = GetCaseFile(strSessionID, strType, strFile);
            if (!File.Exists(strPath))
                throw new COMException("File not found: " + strFile, E_FILENOTFOUND);
            File.Delete(strPath);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetAnnotationAttachmentFile(IStream oStream, string strSessionID, string strFilePath, string strHash)
        {
            WriteFile(oStream, GetCaseFile(strSessionID, "Attachments", strFilePath));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetPexFile(IStream oStream, string strSessionID, string strFile, string strPexType, string strExhibitNames, string strHash)
        {
            WriteFile(oStream, GetCaseFile(strSessionID, strPexType, strFile));
        }

        // a line of column names, then a line a row, tab-separated
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SqlCmd(IStream oStream, string strSessionID, bool bAdminDB, string strSql, string strHash)
        {
            StringBuilder sbText = new StringBuilder();
            using (SqliteConnection oConn = bAdminDB ? OpenAdminDB() : OpenCaseDB(strSessionID))
            using (SqliteCommand oCmd = new SqliteCommand(strSql, oConn))
            using (SqliteDataReader oReader = oCmd.ExecuteReader())
            {
                if (oReader.FieldCount > 0)
                    sbText.Append(string.Join("\t", Enumerable.Range(0, oReader.FieldCount).Select(i => oReader.GetName(i)))).Append('\n');
                while (oReader.Read())
                    sbText.Append(string.Join("\t", Enumerable.Range(0, oReader.FieldCount).Select(i => Convert.ToString(oReader.GetValue(i), CultureInfo.InvariantCulture)))).Append('\n');
            }
            WriteText(oStream, sbText.ToString());
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SqlCmdXml(IStream oStream, string strSessionID, bool bAdminDB, string strSql, string strHash)
        {
            using (SqliteConnection oConn = bAdminDB ? OpenAdminDB() : OpenCaseDB(strSessionID))
            using (SqliteCommand oCmd = new SqliteCommand(strSql, oConn))
                WriteXml(oStream, RowsXml(oCmd, "Rows"));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetKeyFacts(IStream oStream, string strSessionID, int iKeyFactID)
        {
            WriteCaseRows(oStream, strSessionID, "SELECT * FROM KeyFacts WHERE KeyFactID = @Value", iKeyFactID, "KeyFacts");
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetFileAnnotationNav(IStream oStream, string strSessionID, int iImageID, string strFile, string strType, string strTempDir,
            bool bExtractImageText)
        {
            WriteCaseRows(oStream, strSessionID, "SELECT * FROM Annotations WHERE File = @Value", strFile, "FileAnnotationNav");
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetFileTxExhibitNav(IStream oStream, string strSessionID, int iFileAttributeID, string strFile, string strType,
            string strMatterGroup)
        {
            WriteCaseRows(oStream, strSessionID, "SELECT * FROM Exhibits WHERE File = @Value", strFile, "FileTxExhibitNav");
        }

        // lines iRaw1..iRaw2 (1-based, clamped to the file) of the text file <case>/<FileType>/<FileID>, as RTF
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetContentExcerpt_35(IStream oStream, string strSessionID, int iFileID, string strFileType, ref int iRaw1, ref int iRaw2,
            ref int iRaw3, ref int iRaw4, int iDispLoc, int iAnnotationID, string strReportOptionsXML, bool bUseLineBreaks,
            bool bUseParaFormatting, int iPageLineNumStyle, bool bIncludeSource, bool bIsSmartTag, int iOcrSlice, out bool bExcerptIsImage,
            out string strTitle, out string strDocLevelIssueCitation, out string strCitation, out string strTextExcerptRTF)
        {
            string strPath = GetCaseFile(strSessionID, strFileType, iFileID.ToString());
            if (!File.Exists(strPath))
                throw new COMException("File not found: " + iFileID, E_FILENOTFOUND);
            string[] astrLines = File.ReadAllLines(strPath);
            iRaw1 = Math.Max(1, Math.Min(iRaw1, astrLines.Length));
            iRaw2 = Math.Min(Math.Max(iRaw2, iRaw1), astrLines.Length);
            IEnumerable<string> colExcerpt = astrLines.Skip(iRaw1 - 1).Take(iRaw2 - iRaw1 + 1)
                .Select(strLine => strLine.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}"));
            strTextExcerptRTF = "{\\rtf1 " + string.Join(bUseLineBreaks ? "\\par " : " ", colExcerpt) + "}";
            bExcerptIsImage = strFileType == "Image";
            strTitle = iFileID.ToString();
            strDocLevelIssueCitation = "";
            strCitation = string.Format("{0}:{1}-{2}", iFileID, iRaw1, iRaw2);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void BuildSearchIndex(string strSessionID, ref string strOutputDir)
        {
            strOutputDir = IndexCase(strSessionID);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateSearchIndex(string strSessionID, ref string strTaskID)
        {
            IndexCase(strSessionID);
            strTaskID = NewTask("Done", null);
        }

        // counts the indexed files that match the words of the filter XML
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetSearchResultCount(string strSessionID, string strFilterXML, string strReportGuid, ref string strTaskID)
        {
            using (SqliteConnection oConn = OpenCaseDB(strSessionID))
            using (SqliteCommand oCmd = new SqliteCommand("SELECT COUNT(*) FROM SearchIndex WHERE SearchIndex MATCH @Match", oConn))
            {
                oCmd.Parameters.AddWithValue("@Match", XElement.Parse(strFilterXML).Value);
                string strCount = oCmd.ExecuteScalar().ToString();
                string strPath = Path.Combine(m_strReportPath, Guid.NewGuid() + ".xml");
                File.WriteAllText(strPath, "<SearchCount>" + strCount + "</SearchCount>");
                strTaskID = NewTask(strCount, strPath);
            }
        }

        // the case's annotations as the report's rows, in <ReportPath>/<ReportGuid>.xml
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GenerateReport(string strSessionID, uint iReportType, string strFiltersXML, ref string strReportGuid, ref string strTaskID)
        {
            if (string.IsNullOrEmpty(strReportGuid))
                strReportGuid = Guid.NewGuid().ToString();
            string strPath = Path.Combine(m_strReportPath, strReportGuid + ".xml");
            using (SqliteConnection oConn = OpenCaseDB(strSessionID))
            using (SqliteCommand oCmd = new SqliteCommand("SELECT * FROM Annotations", oConn))
            {
                XElement oReport = RowsXml(oCmd, "Report");
                oReport.Add(new XAttribute("Guid", strReportGuid), new XAttribute("Type", iReportType));
                File.WriteAllText(strPath, oReport.ToString(SaveOptions.DisableFormatting));
            }
            strTaskID = NewTask("Done", strPath);
        }

        // the report as XML (FileType 0) or tab-separated text, in <ReportPath>/<ReportGuid>.out
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StartGetReportFile(string strSessionID, string strReportGuid, string strOptionsFiltersXML, string strReportDelimitersXML,
            uint iFileType, bool bUseOutlineImages, out string strTaskID, bool bDoAppend)
        {
            XElement oReport = LoadReport(strSessionID, strReportGuid);
            StringBuilder sbOutput = new StringBuilder();
            if (iFileType == 0)
                sbOutput.Append(oReport.ToString(SaveOptions.DisableFormatting));
            else
            {
                XElement oFirst = oReport.Elements("Row").FirstOrDefault();
                if (oFirst != null)
                    sbOutput.Append(string.Join("\t", oFirst.Attributes().Select(oAttr => oAttr.Name.LocalName))).Append('\n');
                foreach (XElement oRow in oReport.Elements("Row"))
                    sbOutput.Append(string.Join("\t", oRow.Attributes().Select(oAttr => oAttr.Value))).Append('\n');
            }
            string strPath = Path.Combine(m_strReportPath, strReportGuid + ".out");
            if (bDoAppend)
                File.AppendAllText(strPath, sbOutput.ToString());
            else
                File.WriteAllText(strPath, sbOutput.ToString());
            strTaskID = NewTask("Done", strPath);
        }

        // rows iStartId..iEndId (1-based) of the report as an HTML table, in <ReportPath>/<ReportGuid>.html
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StartGetReportURL(string strSessionID, string strReportGuid, string strOptionsFilters, uint iStartId, uint iEndId,
            uint iItemsPerPage, uint iZoomFactor, ref string strTaskID, ref string strURL)
        {
            XElement oReport = LoadReport(strSessionID, strReportGuid);
            StringBuilder sbHtml = new StringBuilder("<html><body><table>");
            foreach (XElement oRow in oReport.Elements("Row").Skip((int)iStartId - 1).Take((int)iEndId - (int)iStartId + 1))
                sbHtml.Append("<tr>").Append(string.Concat(oRow.Attributes().Select(oAttr => "<td>" + System.Net.WebUtility.HtmlEncode(oAttr.Value) + "</td>"))).Append("</tr>");
            sbHtml.Append("</table></body></html>");
            string strPath = Path.Combine(m_strReportPath, strReportGuid + ".html");
            File.WriteAllText(strPath, sbHtml.ToString());
            strURL = new Uri(strPath).AbsoluteUri;
            strTaskID = NewTask("Done", strPath);
        }

        // the report's rows (of iIssueId, when not 0), with the colours as attributes
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetReportNavPane(IStream oStream, string strSessionID, string strReportGuid, uint iIssueId, uint iReportNavType,
            uint iDocumentType, uint iDocumentID, uint iGroupIndex, uint iAnnotID, uint iIssueHilite, uint iAutoTagHilite,
            uint iQuickMarkHilite, uint iSearchHilite, bool bConflateFlag, bool bShowIssueNumbering, bool bExtractImageText)
        {
            XElement oReport = LoadReport(strSessionID, strReportGuid);
            WriteXml(oStream, new XElement("ReportNavPane",
                new XAttribute("Issue", iIssueHilite), new XAttribute("AutoTag", iAutoTagHilite),
                new XAttribute("QuickMark", iQuickMarkHilite), new XAttribute("SearchHilite", iSearchHilite),
                oReport.Elements("Row").Where(oRow => iIssueId == 0 || (string)oRow.Attribute("IssueId") == iIssueId.ToString())));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetReportFile(IStream oStream, string strSessionID, string strReportGuid, string strTaskID, bool bIsXML)
        {
            LnWebTask oTask = GetTask(strSessionID, strTaskID);
            if (oTask.strOutputFile == null)
                throw new COMException("The task has no output", E_FILENOTFOUND);
            WriteFile(oStream, oTask.strOutputFile);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CheckLnWebTaskProgress(string strSessionID, string strTaskID, ref uint iProgressPercent, ref string strProgressString)
        {
            LnWebTask oTask = GetTask(strSessionID, strTaskID);
            iProgressPercent = oTask.iPercent;
            strProgressString = oTask.strProgress;
        }
    } // class LNRASMgr
} // LNRASComLib
