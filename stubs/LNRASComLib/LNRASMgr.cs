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
using Mono.Data.Sqlite;

namespace LNRASComLib
{
    public class LNRASMgr
    {
        private const int E_NOTIMPL = unchecked((int)0x80004001);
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

        private string m_strRepositoryLocation = "";
        private string m_strRepositoryDBName = "";
        private string m_strTempPath = "";
        private string m_strLogFile = "";
        private string m_strLogLevelFile = "";
        private string m_strNoiseWordsFile = "";
        private string m_strReportPath = "";
        private string m_strUserName = "";
        private bool m_bExtractTextForImages = true;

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
        private static void WriteRowsXml(IStream oStream, SqliteCommand oCmd, string strElement)
        {
            StringBuilder sbXml = new StringBuilder();
            using (XmlWriter oWriter = XmlWriter.Create(sbXml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            using (SqliteDataReader oReader = oCmd.ExecuteReader())
            {
                oWriter.WriteStartElement(strElement);
                while (oReader.Read())
                {
                    oWriter.WriteStartElement("Row");
                    for (int i = 0; i < oReader.FieldCount; i++)
                        oWriter.WriteAttributeString(XmlConvert.EncodeLocalName(oReader.GetName(i)), Convert.ToString(oReader.GetValue(i), CultureInfo.InvariantCulture));
                    oWriter.WriteEndElement();
                }
                oWriter.WriteEndElement();
            }
            WriteText(oStream, sbXml.ToString());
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
            m_strTempPath = ResolvePath(strTempPath);
            m_strLogFile = ResolvePath(strLogFile);
            m_strLogLevelFile = strLogLevelFile;
            m_strNoiseWordsFile = strNoiseWordsFile;
            m_strReportPath = ResolvePath(strReportPath);
            m_strUserName = strUserName;
            m_bExtractTextForImages = bExtractTextForImages;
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
                WriteRowsXml(oStream, oCmd, "Rows");
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetKeyFacts(IStream oStream, string strSessionID, int iKeyFactID)
        {
            using (SqliteConnection oConn = OpenCaseDB(strSessionID))
            using (SqliteCommand oCmd = new SqliteCommand("SELECT * FROM KeyFacts WHERE KeyFactID = @KeyFactID", oConn))
            {
                oCmd.Parameters.AddWithValue("@KeyFactID", iKeyFactID);
                WriteRowsXml(oStream, oCmd, "KeyFacts");
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetFileAnnotationNav(IStream oStream, string strSessionID, int iImageID, string strFile, string strType, string strTempDir,
            bool bExtractImageText)
        {
            using (SqliteConnection oConn = OpenCaseDB(strSessionID))
            using (SqliteCommand oCmd = new SqliteCommand("SELECT * FROM Annotations WHERE File = @File", oConn))
            {
                oCmd.Parameters.AddWithValue("@File", strFile);
                WriteRowsXml(oStream, oCmd, "FileAnnotationNav");
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetFileTxExhibitNav(IStream oStream, string strSessionID, int iFileAttributeID, string strFile, string strType,
            string strMatterGroup)
        {
            using (SqliteConnection oConn = OpenCaseDB(strSessionID))
            using (SqliteCommand oCmd = new SqliteCommand("SELECT * FROM Exhibits WHERE File = @File", oConn))
            {
                oCmd.Parameters.AddWithValue("@File", strFile);
                WriteRowsXml(oStream, oCmd, "FileTxExhibitNav");
            }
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

        public void BuildSearchIndex(string strSessionID, ref string strOutputDir) { throw new COMException("Not implemented", E_NOTIMPL); }

        public void UpdateSearchIndex(string strSessionID, ref string strTaskID) { throw new COMException("Not implemented", E_NOTIMPL); }

        public void GetSearchResultCount(string strSessionID, string strFilterXML, string strReportGuid, ref string strTaskID)
        { throw new COMException("Not implemented", E_NOTIMPL); }

        public void GenerateReport(string strSessionID, uint iReportType, string strFiltersXML, ref string strReportGuid, ref string strTaskID)
        { throw new COMException("Not implemented", E_NOTIMPL); }

        public void StartGetReportFile(string strSessionID, string strReportGuid, string strOptionsFiltersXML, string strReportDelimitersXML,
            uint iFileType, bool bUseOutlineImages, out string strTaskID, bool bDoAppend)
        { throw new COMException("Not implemented", E_NOTIMPL); }

        public void StartGetReportURL(string strSessionID, string strReportGuid, string strOptionsFilters, uint iStartId, uint iEndId,
            uint iItemsPerPage, uint iZoomFactor, ref string strTaskID, ref string strURL)
        { throw new COMException("Not implemented", E_NOTIMPL); }

        public void GetReportNavPane(IStream oStream, string strSessionID, string strReportGuid, uint iIssueId, uint iReportNavType,
            uint iDocumentType, uint iDocumentID, uint iGroupIndex, uint iAnnotID, uint iIssueHilite, uint iAutoTagHilite,
            uint iQuickMarkHilite, uint iSearchHilite, bool bConflateFlag, bool bShowIssueNumbering, bool bExtractImageText)
        { throw new COMException("Not implemented", E_NOTIMPL); }

        public void GetReportFile(IStream oStream, string strSessionID, string strReportGuid, string strTaskID, bool bIsXML)
        { throw new COMException("Not implemented", E_NOTIMPL); }

        public void CheckLnWebTaskProgress(string strSessionID, string strTaskID, ref uint iProgressPercent, ref string strProgressString)
        { throw new COMException("Not implemented", E_NOTIMPL); }
    } // class LNRASMgr
} // LNRASComLib
