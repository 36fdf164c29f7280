/*
 * Posts XML requests to the service's pages through the shared fixture and checks the returned
 * status and body. It covers SQL run against the case or admin database, returned as tab-separated
 * text or row XML; refusal of a case-database call when no case is open; content excerpts clamped
 * to the file; and refusal of ids that are not numbers. Tests in the "Service" collection share
 * one fixture, so rows inserted by one test stay for later tests.
 */
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace SelriFen.Tests
{
    [Collection("Service")]
    public class DatabaseTests
    {
        private readonly ServiceFixture m_oService;

        public DatabaseTests(ServiceFixture oService)
        {
            m_oService = oService;
        }

        /// <summary>
        /// The SQL goes into the XML unescaped, so a query here cannot contain '&lt;' or '&amp;'.
        /// strAdminDB is empty to use the case database, or "&lt;AdminDB/&gt;" to use the admin
        /// one.
        /// </summary>
        private (int, string) Sql(string strPage, string strSessionID, string strSql, string strAdminDB = "")
        {
            return m_oService.Post(strPage, "<X><SessionID>" + strSessionID + "</SessionID>" + strAdminDB + "<Sql>" + strSql + "</Sql><Hash/></X>");
        }

        [Fact]
        public void SqlCmdInsertsAndSelectsTabSeparatedRows()
        {
            string strSessionID = m_oService.OpenCase();
            // The INSERT gives an empty body because SqlCmd writes the header line only when the
            // command returns columns. The SELECT then gives the header line and one line per row.
            Assert.Equal((200, ""), Sql("sqlcmd.aspx", strSessionID, "INSERT OR REPLACE INTO KeyFacts(KeyFactID, Fact) VALUES(100, 'signed')"));
            Assert.Equal((200, "KeyFactID\tFact\n100\tsigned\n"), Sql("sqlcmd.aspx", strSessionID, "SELECT * FROM KeyFacts WHERE KeyFactID = 100"));
        }

        [Fact]
        public void SqlCmdXmlReadsTheAdminDB()
        {
            Assert.Equal((200, "<Rows><Row LoginName=\"admin\" /></Rows>"), Sql("SqlCmdXml.aspx", m_oService.Login(), "SELECT LoginName FROM Users", "<AdminDB/>"));
        }

        [Fact]
        public void CaseDBCallWithNoCaseOpenIsRefused()
        {
            // No case is open for this session, so the case folder lookup throws 0x8007139F, whose
            // low word 0x139F is 5023; the page answers it with status 299.
            var (iStatus, strBody) = Sql("SqlCmdXml.aspx", m_oService.Login(), "SELECT * FROM KeyFacts");
            Assert.Equal(299, iStatus);
            Assert.StartsWith("<Error Number=\"5023\">", strBody);
        }

        [Theory]
        [InlineData("GetKeyFacts.aspx", "INSERT OR REPLACE INTO KeyFacts VALUES(200, 'fact')", "<KeyFactID>200</KeyFactID>", "<KeyFacts><Row KeyFactID=\"200\" Fact=\"fact\" /></KeyFacts>")]
        [InlineData("GetFileAnnotationNav.aspx", "INSERT OR REPLACE INTO Annotations VALUES(200, 'Nav1', 3, 'note')", "<File Type=\"Text\" ID=\"1\">Nav1</File>",
            "<FileAnnotationNav><Row AnnotID=\"200\" File=\"Nav1\" IssueId=\"3\" Text=\"note\" /></FileAnnotationNav>")]
        [InlineData("GetFileTXExhibitNav.aspx", "DELETE FROM Exhibits WHERE File = 'Nav2'; INSERT INTO Exhibits VALUES('Nav2', 'Exhibit A', 4)", "<File Type=\"Text\" ID=\"1\">Nav2</File>",
            "<FileTxExhibitNav><Row File=\"Nav2\" Name=\"Exhibit A\" Page=\"4\" /></FileTxExhibitNav>")]
        public void ViewAnswersTheInsertedRows(string strPage, string strInsert, string strRequest, string strRows)
        {
            string strSessionID = m_oService.OpenCase();
            // Every row that matches the view's query comes back, which is why the Exhibits case
            // deletes earlier Nav2 rows first; otherwise they would add extra Row elements.
            Assert.Equal(200, Sql("sqlcmd.aspx", strSessionID, strInsert).Item1);
            Assert.Equal((200, strRows), m_oService.Post(strPage, "<X><SessionID>" + strSessionID + "</SessionID>" + strRequest + "</X>"));
        }

        [Theory]
        [InlineData("9", "1", "3", "{\\rtf1 line two\\par line three}")]
        [InlineData("3", "0", "3", "{\\rtf1 line two line three}")]
        public void ContentExcerptGivesTheLinesClampedToTheFile(string strRaw2, string strLineBreaks, string strClampedRaw2, string strRTF)
        {
            string strSessionID = m_oService.OpenCase();
            // ReadAllLines does not count the trailing newline, so the file has three lines. Raw1
            // 2 stays, and Raw2 9 clamps to 3, giving lines two and three. These are joined by
            // "\par " when LineBreaks is 1 and by a space when it is 0.
            m_oService.PutFile(strSessionID, "Text", "42", Encoding.UTF8.GetBytes("line one\nline two\nline three\n"));
            var (iStatus, strBody) = m_oService.Post("GetContentExcerpt.aspx", "<X><SessionID>" + strSessionID + "</SessionID><File Type=\"Text\">42</File>"
                + "<Loc Raw1=\"2\" Raw2=\"" + strRaw2 + "\" Raw3=\"0\" Raw4=\"0\" DispLoc=\"0\"/><AnnotID>0</AnnotID><LineBreaks>" + strLineBreaks + "</LineBreaks>"
                + "<Outline>0</Outline><ReportOptionsXML/><PageLineNumStyle>0</PageLineNumStyle><IncludeSource>0</IncludeSource><IsSmartTag>0</IsSmartTag></X>");
            Assert.Equal(200, iStatus);
            XElement oExcerpt = XElement.Parse(strBody);
            Assert.Equal(strClampedRaw2, oExcerpt.Element("Loc").Attribute("Raw2").Value);
            Assert.Equal("42:2-" + strClampedRaw2, oExcerpt.Element("Citation").Value);
            Assert.Equal(strRTF, oExcerpt.Element("TextExcerpt").Value);
        }

        [Theory]
        [InlineData("GetKeyFacts.aspx", "<KeyFactID>x</KeyFactID>", "1600")]
        [InlineData("GetFileAnnotationNav.aspx", "<File Type=\"Text\" ID=\"x\">Nav1</File>", "1600")]
        [InlineData("GetFileTXExhibitNav.aspx", "<File Type=\"Text\">Nav2</File>", "1600")]
        [InlineData("GetContentExcerpt.aspx", "<File Type=\"Text\">x</File>", "87")]
        public void IdThatIsNotANumberIsRefusedByThePage(string strPage, string strRequest, string strError)
        {
            // The manager would refuse the unknown session id "x" with 5. Getting 1600 or 87
            // instead shows that the page rejects the id before any manager call.
            var (iStatus, strBody) = m_oService.Post(strPage, "<X><SessionID>x</SessionID>" + strRequest + "</X>");
            Assert.Equal(299, iStatus);
            Assert.StartsWith("<Error Number=\"" + strError + "\">", strBody);
        }
    }
}
