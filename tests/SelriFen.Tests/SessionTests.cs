/*
 * Tests login, session and case state through the pages, using FindSession to read back which user
 * and case a session holds. Each test makes its own session, so a logout or case change in one
 * test does not reach the others, though all share one service. The refusal numbers asserted here
 * are 5 for a wrong password or logged-out session, 2 for a case ID with no case, and 1600 for
 * requests the page refuses.
 */
using System.Xml.Linq;
using Xunit;

namespace SelriFen.Tests
{
    [Collection("Service")]
    public class SessionTests
    {
        private readonly ServiceFixture m_oService;

        public SessionTests(ServiceFixture oService)
        {
            m_oService = oService;
        }

        /// <summary>
        /// Asserts that the session belongs to user 1, which the admin login gives, and returns
        /// CaseId as text: "0" when no case is open.
        /// </summary>
        private string FindCase(string strSessionID)
        {
            var (iStatus, strBody) = m_oService.Post("FindSession.aspx", "<FindSession><SessionID>" + strSessionID + "</SessionID></FindSession>");
            Assert.Equal(200, iStatus);
            Assert.Equal("1", XElement.Parse(strBody).Element("UserId").Value);
            return XElement.Parse(strBody).Element("CaseId").Value;
        }

        [Fact]
        public void LoginAnswersASessionWithItsTimeout()
        {
            // Same body as ServiceFixture.Login, sent directly so the whole answer, including
            // SessionTimeout, can be read.
            var (iStatus, strBody) = m_oService.Post("Login.aspx", "<Login><UserID>admin</UserID><Pwd>admin</Pwd><RasID/><RasPwd/>"
                + "<ClientApplication/><AccessToken/><ClientMachine>test</ClientMachine></Login>");
            Assert.Equal(200, iStatus);
            Assert.Equal("20", XElement.Parse(strBody).Element("SessionTimeout").Value);
            // A fresh login holds no case, so FindSession reports CaseId 0.
            Assert.Equal("0", FindCase(XElement.Parse(strBody).Element("SessionID").Value));
        }

        [Fact]
        public void LoginWithAWrongPasswordIsRefused()
        {
            var (iStatus, strBody) = m_oService.Post("Login.aspx", "<Login><UserID>admin</UserID><Pwd>wrong</Pwd><RasID/><RasPwd/>"
                + "<ClientApplication/><AccessToken/><ClientMachine>test</ClientMachine></Login>");
            Assert.Equal(299, iStatus);
            Assert.StartsWith("<Error Number=\"5\">", strBody);
        }

        [Fact]
        public void LoginUsingSessionIdGivesAnotherSessionOfTheUser()
        {
            string strSessionID = m_oService.Login();
            // The new session comes from the old SessionID instead of a password. It must differ
            // from the old one and start with no case open.
            var (iStatus, strBody) = m_oService.Post("LoginUsingSessionId.aspx", "<LoginUsingSessionID><SessionID>" + strSessionID
                + "</SessionID><RasID/><RasPwd/><ClientApplication/><AccessToken/><ClientMachine>test</ClientMachine></LoginUsingSessionID>");
            Assert.Equal(200, iStatus);
            string strNewSessionID = XElement.Parse(strBody).Element("SessionID").Value;
            Assert.NotEqual(strSessionID, strNewSessionID);
            Assert.Equal("0", FindCase(strNewSessionID));
        }

        [Fact]
        public void LoggedOutSessionIsRefused()
        {
            string strSessionID = m_oService.Login();
            string strRequest = "<Session><SessionID>" + strSessionID + "</SessionID></Session>";
            // Touch must succeed before logout, so the later refusal is shown to come from the
            // logout itself.
            Assert.Equal((200, "<TouchSessionOK></TouchSessionOK>"), m_oService.Post("TouchSession.aspx", strRequest));
            Assert.Equal((200, "<LogoutOK/>"), m_oService.Post("Logout.aspx", strRequest));
            var (iStatus, strBody) = m_oService.Post("TouchSession.aspx", strRequest);
            Assert.Equal(299, iStatus);
            // A logged-out session gets 5, the same number as a wrong password.
            Assert.StartsWith("<Error Number=\"5\">", strBody);
        }

        [Fact]
        public void OpenCaseAndCloseCaseShowInFindSession()
        {
            string strSessionID = m_oService.Login();
            Assert.Equal((200, "<OpenCaseOK/>"), m_oService.Post("OpenCase.aspx", "<OpenCase><SessionID>" + strSessionID + "</SessionID><CaseID>1</CaseID></OpenCase>"));
            Assert.Equal("1", FindCase(strSessionID));
            Assert.Equal((200, "<CloseCaseOK/>"), m_oService.Post("CloseCase.aspx", "<CloseCase><SessionID>" + strSessionID + "</SessionID></CloseCase>"));
            // After CloseCase the session is back to CaseId 0.
            Assert.Equal("0", FindCase(strSessionID));
        }

        /// <summary>
        /// Case 99 names no case and gets 2, while case 0 is refused by the page with 1600.
        /// </summary>
        [Theory]
        [InlineData("99", "2")]
        [InlineData("0", "1600")]
        public void OpenCaseOfNoCaseIsRefused(string strCaseID, string strError)
        {
            string strSessionID = m_oService.Login();
            var (iStatus, strBody) = m_oService.Post("OpenCase.aspx", "<OpenCase><SessionID>" + strSessionID + "</SessionID><CaseID>" + strCaseID + "</CaseID></OpenCase>");
            Assert.Equal(299, iStatus);
            Assert.StartsWith("<Error Number=\"" + strError + "\">", strBody);
        }

        [Fact]
        public void LoginWithoutClientMachineIsRefusedByThePage()
        {
            // Leaving out ClientMachine makes the page fail to parse the request, with exactly
            // this message.
            Assert.Equal((299, "<Error Number=\"1600\">Could not parse the incoming xml document</Error>"), m_oService.Post("Login.aspx",
                "<Login><UserID>admin</UserID><Pwd>admin</Pwd><RasID/><RasPwd/><ClientApplication/><AccessToken/></Login>"));
        }
    }
}
