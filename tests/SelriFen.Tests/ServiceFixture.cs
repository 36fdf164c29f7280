/*
 * Starts the web service by running start.sh with a free loopback port and waits until it answers.
 * It offers helpers that post XML to pages under WS/, log in, open the sample case and upload
 * files. xUnit builds one instance for the "Service" collection, so every test class in it shares
 * one process and one HttpClient. Dispose kills the process tree once they finish. Helpers return
 * (status, body) tuples without throwing on error statuses, so tests can assert refusals directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace SelriFen.Tests
{
    // Runs ./start.sh on a free loopback port for the tests, and stops it after them.
    public class ServiceFixture : IDisposable
    {
        private readonly Process m_oProcess;
        /// <summary>
        /// BaseAddress is the service root, so page paths are relative, as in "WS/locate.aspx".
        /// </summary>
        public readonly HttpClient Client;

        /// <summary>
        /// Walks up from the test binary folder until it reaches the folder holding start.sh.
        /// </summary>
        public static string Root
        {
            get
            {
                string strRoot = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(strRoot, "start.sh")))
                    strRoot = Path.GetDirectoryName(strRoot.TrimEnd('/'));
                return strRoot;
            }
        }

        public ServiceFixture() : this(Root)
        {
        }

        // runs the start.sh of that web root
        internal ServiceFixture(string strRoot)
        {
            // Port 0 lets the OS pick a free port. The listener is stopped at once so start.sh can
            // bind that port.
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int iPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();

            m_oProcess = Process.Start(new ProcessStartInfo("sh", "start.sh " + iPort) { WorkingDirectory = strRoot });
            Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + iPort + "/") };
            // A refused connection surfaces as an AggregateException from .Result, and a 502
            // answer also counts as not ready. Attempt i=120 failing throws after 120 sleeps of
            // 500 ms, so the limit is 121 tries over about 60 seconds.
            for (int i = 0; ; i++)
            {
                try
                {
                    if (Client.GetAsync("").Result.StatusCode != HttpStatusCode.BadGateway)
                        break;
                }
                catch (AggregateException)
                {
                }
                if (i == 120)
                    throw new TimeoutException("start.sh did not answer on port " + iPort);
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Sends the XML as UTF-8 text/xml. There is no status check, so 299 and other codes reach
        /// the caller.
        /// </summary>
        public (int, string) Post(string strPage, string strXml)
        {
            HttpResponseMessage oResponse = Client.PostAsync("WS/" + strPage, new StringContent(strXml, Encoding.UTF8, "text/xml")).Result;
            return ((int)oResponse.StatusCode, oResponse.Content.ReadAsStringAsync().Result);
        }

        // a new session of the sample user
        public string Login()
        {
            // ClientMachine must be present; SessionTests shows the page refuses a Login without
            // it.
            var (iStatus, strBody) = Post("Login.aspx", "<Login><UserID>admin</UserID><Pwd>admin</Pwd><RasID/><RasPwd/><ClientApplication/>"
                + "<AccessToken/><ClientMachine>test</ClientMachine></Login>");
            Assert.Equal(200, iStatus);
            return XElement.Parse(strBody).Element("SessionID").Value;
        }

        // a new session of the sample user with the sample case open
        public string OpenCase()
        {
            string strSessionID = Login();
            Assert.Equal((200, "<OpenCaseOK/>"), Post("OpenCase.aspx", "<OpenCase><SessionID>" + strSessionID + "</SessionID><CaseID>1</CaseID></OpenCase>"));
            return strSessionID;
        }

        /// <summary>
        /// The names go into the query string unescaped, so they must not hold characters such as
        /// &amp; or spaces. When bGZip is true, abBody must already be gzip data; the flag is sent
        /// as TRUE or FALSE.
        /// </summary>
        public (int, string) PutFile(string strSessionID, string strType, string strFile, byte[] abBody, bool bGZip = false)
        {
            ByteArrayContent oContent = new ByteArrayContent(abBody);
            oContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            HttpResponseMessage oResponse = Client.PostAsync("WS/PutFile.aspx?SessionID=" + strSessionID + "&FileName=" + strFile + "&FileType=" + strType
                + "&GZip=" + (bGZip ? "TRUE" : "FALSE"), oContent).Result;
            return ((int)oResponse.StatusCode, oResponse.Content.ReadAsStringAsync().Result);
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, so processes started by start.sh end too,
            // not only sh.
            m_oProcess.Kill(true);
            m_oProcess.WaitForExit();
        }
    }

    /// <summary>
    /// Binds the collection name "Service" to the fixture. Classes marked [Collection("Service")]
    /// get the same instance injected, and xUnit runs their tests one at a time.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
