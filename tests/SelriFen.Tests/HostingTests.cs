/*
 * Checks the hosted service as a whole rather than any file or case: the locate answer, the
 * refusal of GET on pages, a page refusing a request without SessionID, cache headers on the
 * default page, and how a bad setting at startup shows up. The last test starts a second service
 * from its own web root through the internal ServiceFixture constructor.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SelriFen.Tests
{
    [Collection("Service")]
    public class HostingTests
    {
        private readonly ServiceFixture m_oService;

        public HostingTests(ServiceFixture oService)
        {
            m_oService = oService;
        }

        [Fact]
        public void LocateAnswersTheSampleRepository()
        {
            var (iStatus, strBody) = m_oService.Post("locate.aspx", "<Locate/>");
            Assert.Equal(200, iStatus);
            Assert.StartsWith("<LocateOK>", strBody);
            Assert.Contains("<RepositoryName>Sample Repository</RepositoryName>", strBody);
            Assert.Contains("<RepositoryIdentity>6F1C2A9E-3B4D-4E5F-8A7B-1C2D3E4F5A6B</RepositoryIdentity>", strBody);
        }

        [Fact]
        public void GetOnAPageIsForbidden()
        {
            // Pages under WS/ answer only POST; a plain GET gets 403.
            Assert.Equal(403, (int)m_oService.Client.GetAsync("WS/locate.aspx").Result.StatusCode);
        }

        [Fact]
        public void LogoutWithoutSessionIdIsRefusedByThePage()
        {
            // With no SessionID element at all, the page itself refuses the request with 1600.
            var (iStatus, strBody) = m_oService.Post("Logout.aspx", "<Logout/>");
            Assert.Equal(299, iStatus);
            Assert.StartsWith("<Error Number=\"1600\">", strBody);
        }

        [Fact]
        public void DefaultPageIsNotCached()
        {
            var oResponse = m_oService.Client.GetAsync("").Result;
            Assert.Contains("id=\"form1\"", oResponse.Content.ReadAsStringAsync().Result);
            Assert.True(oResponse.Headers.CacheControl.NoStore);
            Assert.Equal("no-cache", oResponse.Headers.Pragma.Single().Name);
        }

        [Fact]
        public void StartupFailureIsShownOnThePages()
        {
            // Builds a second web root whose entries are symbolic links to the real one, so only
            // Web.config differs.
            string strRoot = Directory.CreateTempSubdirectory().FullName;
            foreach (string strName in new[] { "bin", "WS", "stubs", "Global.asax", "start.sh", "nginx.conf" })
                File.CreateSymbolicLink(Path.Combine(strRoot, strName), Path.Combine(ServiceFixture.Root, strName));
            // Adds an appSettings key with the value "yes". The expected answer below is the .NET
            // message for a string that does not parse as a number.
            File.WriteAllText(Path.Combine(strRoot, "Web.config"), File.ReadAllText(Path.Combine(ServiceFixture.Root, "Web.config"))
                .Replace("<appSettings>", "<appSettings><add key=\"NavPaneShouldExtractTextForImages\" value=\"yes\"/>"));
            // Disposing at the end of the block kills the second service while the shared one
            // keeps running.
            using (ServiceFixture oService = new ServiceFixture(strRoot))
            {
                Assert.Contains("Input string was not in a correct format", oService.Post("locate.aspx", "<Locate/>").Item2);
            }
        }
    }
}
