/*
 * Drives the background task pages. A call starts a task and answers its TaskID,
 * CheckLnWebTaskProgress reports its progress and result string, and GetReportFile fetches its
 * output. xUnit makes a new instance per test, so each test gets its own session with case 1 open
 * and its own report GUID, keeping reports apart in the shared service. A report is built by
 * writing Annotations rows through sqlcmd.aspx and then calling GenerateReport.
 * StartGetReportFile, StartGetReportURL and GetReportNavPane then read that report by its GUID.
 */
using System;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace SelriFen.Tests
{
    [Collection("Service")]
    public class TaskTests
    {
        private readonly ServiceFixture m_oService;
        /// <summary>
        /// Set in the constructor from OpenCase, so every helper call runs with case 1 open.
        /// </summary>
        private readonly string m_strSessionID;
        /// <summary>
        /// New for each test instance, so ReportFile and the report pages see only this test's
        /// report.
        /// </summary>
        private readonly string m_strReportGuid = Guid.NewGuid().ToString();

        public TaskTests(ServiceFixture oService)
        {
            m_oService = oService;
            m_strSessionID = oService.OpenCase();
        }

        /// <summary>
        /// Wraps the request fragment in an X element after the SessionID and demands status 200.
        /// </summary>
        private string Post(string strPage, string strRequest)
        {
            var (iStatus, strBody) = m_oService.Post(strPage, "<X><SessionID>" + m_strSessionID + "</SessionID>" + strRequest + "</X>");
            Assert.Equal(200, iStatus);
            return strBody;
        }

        private string TaskID(string strBody)
        {
            XElement oAnswer = XElement.Parse(strBody);
            // Some pages nest the ID in a TaskID element and others answer it as the root's text;
            // the ?? falls back to the root value.
            return (oAnswer.Element("TaskID") ?? oAnswer).Value;
        }

        private string Progress(string strTaskID)
        {
            // Checked once with no polling, so the task must already be at 100 percent.
            // ProgressString holds the result, such as "Done" or a count.
            XElement oProgress = XElement.Parse(Post("CheckLnWebTaskProgress.aspx", "<TaskID>" + strTaskID + "</TaskID>"));
            Assert.Equal("100", oProgress.Element("ProgressPercent").Value);
            return oProgress.Element("ProgressString").Value;
        }

        private string ReportFile(string strTaskID)
        {
            return Post("GetReportFile.aspx", "<ReportGuid>" + m_strReportGuid + "</ReportGuid><TaskID>" + strTaskID + "</TaskID><IsXML>0</IsXML>");
        }

        private string SearchCount(string strWord)
        {
            // The filter is nested XML, sent as escaped text inside OptionsFiltersXML, and the
            // report GUID is left empty.
            return TaskID(Post("GetSearchCount.aspx", "<ReportGuid></ReportGuid><OptionsFiltersXML>&lt;Filter&gt;" + strWord + "&lt;/Filter&gt;</OptionsFiltersXML>"));
        }

        private void GenerateReport(string strAnnotations)
        {
            // INSERT OR REPLACE lets tests reuse the same AnnotID values, such as 400 in two
            // tests, without a key clash.
            Post("sqlcmd.aspx", "<Sql>INSERT OR REPLACE INTO Annotations VALUES" + strAnnotations + "</Sql><Hash/>");
            string strTaskID = TaskID(Post("GenerateReport.aspx", "<ReportType>1</ReportType><ReportGuid>" + m_strReportGuid + "</ReportGuid><OptionsFiltersXML></OptionsFiltersXML>"));
            Assert.Equal("Done", Progress(strTaskID));
            Assert.Contains("<Report Guid=\"" + m_strReportGuid + "\" Type=\"1\">", ReportFile(strTaskID));
        }

        private string StartGetReportFile(string strFileType, string strDoAppend)
        {
            // A DoAppend element is sent only when the caller passes one.
            return TaskID(Post("StartGetReportFile.aspx", "<ReportGuid>" + m_strReportGuid + "</ReportGuid><OptionsFiltersXML></OptionsFiltersXML>"
                + "<ReportDelimitersXML></ReportDelimitersXML><FileType>" + strFileType + "</FileType><UseOutlineImagesFlag>0</UseOutlineImagesFlag>" + strDoAppend));
        }

        [Fact]
        public void SearchCountFollowsTheIndexedFiles()
        {
            // A word made from a new GUID cannot be in any indexed file yet, so the first count is
            // 0.
            string strWord = "w" + Guid.NewGuid().ToString("N");
            Assert.EndsWith("/Repository/1</BuildSearchIndexOK>", Post("BuildSearchIndex.aspx", ""));
            Assert.Equal("0", Progress(SearchCount(strWord)));
            // Uploads a Text file named after the word that holds it once. updatesearchindex must
            // then finish before the count becomes 1.
            m_oService.PutFile(m_strSessionID, "Text", strWord, Encoding.UTF8.GetBytes("the " + strWord + " text"));
            Assert.Equal("Done", Progress(TaskID(Post("updatesearchindex.aspx", ""))));
            string strTaskID = SearchCount(strWord);
            Assert.Equal("1", Progress(strTaskID));
            // The same task's report file holds the count as a SearchCount element.
            Assert.Equal("<SearchCount>1</SearchCount>", ReportFile(strTaskID));
        }

        [Fact]
        public void ReportFileAppendsToItsEarlierOutput()
        {
            GenerateReport("(400, 'Rep1', 5, 'reported')");
            string strText = ReportFile(StartGetReportFile("1", ""));
            // FileType 1 gives tab-separated text with a header row. The row for 400 shows the
            // columns in the order they were inserted.
            Assert.StartsWith("AnnotID\tFile\tIssueId\tText\n", strText);
            Assert.Contains("400\tRep1\t5\treported\n", strText);
            // FileType 0 with DoAppend 1 keeps the earlier text and adds the XML report after it.
            string strAppended = ReportFile(StartGetReportFile("0", "<DoAppend>1</DoAppend>"));
            Assert.StartsWith(strText + "<Report Guid=", strAppended);
        }

        [Fact]
        public void ReportURLIsAnHtmlTableOfTheRows()
        {
            GenerateReport("(400, 'Rep1', 5, 'reported')");
            // StartId 1 to EndId 1 asks for one row, so the HTML from the task must hold exactly
            // one tr.
            XElement oAnswer = XElement.Parse(Post("StartGetReportURL.aspx", "<ReportGuid>" + m_strReportGuid + "</ReportGuid><OptionsFiltersXML></OptionsFiltersXML>"
                + "<StartId>1</StartId><EndId>1</EndId><ItemsPerPage>10</ItemsPerPage><ZoomFactor>100</ZoomFactor>"));
            Assert.StartsWith("file:///", oAnswer.Element("URL").Value);
            Assert.Single(XElement.Parse(ReportFile(oAnswer.Element("TaskID").Value)).Descendants("tr"));
        }

        [Fact]
        public void ReportNavPaneKeepsTheRowsOfItsIssue()
        {
            // Two annotations sit on issues 7 and 8, so filtering on IssueId 7 must leave out 402.
            GenerateReport("(401, 'Nav7', 7, 'seven'), (402, 'Nav8', 8, 'eight')");
            XElement oNavPane = XElement.Parse(Post("GetReportNavPane.aspx", "<ReportGuid>" + m_strReportGuid + "</ReportGuid><IssueId>7</IssueId>"
                + "<ReportNavType>0</ReportNavType><DocumentType>0</DocumentType><DocID>0</DocID><GroupIndex>0</GroupIndex><AnnotType>0</AnnotType>"
                + "<ShowIssueNumbering>0</ShowIssueNumbering><Colors Issue=\"255\" AutoTag=\"65280\" QuickMark=\"16711680\"/><ConflateFlag>0</ConflateFlag>"));
            // The Issue attribute carries back the Issue color sent in the request.
            Assert.Equal("255", oNavPane.Attribute("Issue").Value);
            Assert.All(oNavPane.Elements("Row"), oRow => Assert.Equal("7", oRow.Attribute("IssueId").Value));
            Assert.Contains(oNavPane.Elements("Row"), oRow => oRow.Attribute("AnnotID").Value == "401");
        }

        [Fact]
        public void UnknownTaskIsNotFound()
        {
            // The same unknown task ID gives Number 2 from the progress page but DEVERROR from
            // GetReportFile.
            Assert.Equal((299, "<Error Number=\"2\">Unknown task</Error>"),
                m_oService.Post("CheckLnWebTaskProgress.aspx", "<X><SessionID>" + m_strSessionID + "</SessionID><TaskID>none</TaskID></X>"));
            Assert.Equal((299, "<Error Number=\"DEVERROR\">Unknown task</Error>"), m_oService.Post("GetReportFile.aspx",
                "<X><SessionID>" + m_strSessionID + "</SessionID><ReportGuid></ReportGuid><TaskID>none</TaskID><IsXML>0</IsXML></X>"));
        }

        /// <summary>
        /// Each request leaves out numeric elements that the successful calls above send, such as
        /// ReportType, IssueId, FileType, StartId or IsXML. The page refuses it with 1600 and this
        /// fixed message.
        /// </summary>
        [Theory]
        [InlineData("GenerateReport.aspx", "")]
        [InlineData("GetReportNavPane.aspx", "<ReportGuid/>")]
        [InlineData("StartGetReportFile.aspx", "<ReportGuid/><OptionsFiltersXML/><ReportDelimitersXML/>")]
        [InlineData("StartGetReportURL.aspx", "<ReportGuid/><OptionsFiltersXML/>")]
        [InlineData("GetReportFile.aspx", "<ReportGuid/><TaskID/>")]
        public void MissingNumberIsRefusedByThePage(string strPage, string strRequest)
        {
            Assert.Equal((299, "<Error Number=\"1600\">Could not parse the incoming xml document</Error>"),
                m_oService.Post(strPage, "<X><SessionID>" + m_strSessionID + "</SessionID>" + strRequest + "</X>"));
        }
    }
}
