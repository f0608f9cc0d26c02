using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using SyviTra.Common;
using Xunit;

namespace SyviTra.Tests
{
    /// <summary>
    /// The Central Administration pages, over HTTP to the host that start.sh starts; the test shares the host's farm folder (HOST_FARM_DIR).
    /// </summary>
    public class PageTests : FarmTest
    {
        private const string Site = "http://127.0.0.1:8080/_admin/CCAdminPages/";

        /// <summary>
        /// Automatic redirects are off, so ClickForRedirect sees the 302 and its Location header
        /// rather than the target page.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        /// <summary>
        /// The resx path is relative to the folder of the test assembly, four levels up.
        /// </summary>
        private static readonly XElement Resources = XElement.Load(Path.Combine(Path.GetDirectoryName(typeof(PageTests).Assembly.Location), "../../../../web/App_GlobalResources/SyviTra.resx"));

        public PageTests()
        {
            // This runs after the FarmTest constructor, so it replaces that fresh folder with the
            // host's folder. The registry URL written there still applies.
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM_DIR", Environment.GetEnvironmentVariable("HOST_FARM_DIR"));
        }

        private static string Text(string key)
        {
            // Single throws if the key is missing or appears twice in the resx file.
            return Resources.Elements("data").Single(data => (string)data.Attribute("name") == key).Element("value").Value;
        }

        private static string Get(string page)
        {
            return Client.GetStringAsync(Site + page).Result;
        }

        /// <summary>
        /// Clicks a button of a page got before: posts the page's hidden fields back, with a file for inputFile.
        /// </summary>
        private static HttpResponseMessage Click(string page, string html, string button, byte[] file = null)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            // Captures the name and value of each hidden input whose name starts with two
            // underscores, such as the view state. Values are HTML-decoded because the page
            // escapes them.
            foreach (Match hidden in Regex.Matches(html, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                form.Add(new StringContent(WebUtility.HtmlDecode(hidden.Groups[2].Value)), hidden.Groups[1].Value);
            }

            // The button's name posted as a form field tells WebForms which click handler to run.
            form.Add(new StringContent(button), button);
            if (file != null)
            {
                form.Add(new ByteArrayContent(file), "inputFile", "license.key");
            }

            return Client.PostAsync(Site + page, form).Result;
        }

        private static string ClickForPage(string page, string html, string button, byte[] file = null)
        {
            HttpResponseMessage response = Click(page, html, button, file);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string ClickForRedirect(string page, string button)
        {
            // The page is fetched again here, so callers pass no HTML.
            HttpResponseMessage response = Click(page, Get(page), button);
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            // OriginalString keeps the Location as the server sent it, which the callers match
            // with EndsWith or Equal.
            return response.Headers.Location.OriginalString;
        }

        [Fact]
        public void ManagerListsAndFiltersTheLicensesAndDetailsShowsOne()
        {
            License license = AddTrial("PageListed");

            // The manager links each product name to its details page by lid.
            Assert.Contains("<a href=\"ccProductDetails.aspx?lid=" + license.Id + "\">PageListed</a>", Get("ccProductLicenseManager.aspx"));
            // The view query parameter filters the list: view=1 shows the trial and view=2 hides
            // it.
            Assert.Contains("PageListed", Get("ccProductLicenseManager.aspx?view=1"));
            Assert.DoesNotContain("PageListed", Get("ccProductLicenseManager.aspx?view=2"));
            string details = Get("ccProductDetails.aspx?lid=" + license.Id);
            Assert.Contains("<td>PageListed</td>", details);
            Assert.Contains("<td>NotActivated</td>", details);
            Assert.Contains("ccProductActivation.aspx?lid=" + license.Id, details);
            // The ampersand appears as &amp; because the link sits inside HTML.
            Assert.Contains("ccUploadLicenseKey.aspx?type=2&amp;lid=" + license.Id, details);
        }

        [Fact]
        public void UploadRefusesFilesThatAreNotKeysAndCancelGoesBack()
        {
            const string page = "ccUploadLicenseKey.aspx?type=1";
            string html = Get(page);
            Assert.Contains(Text("ul_text_description_ProductKey"), html);
            byte[] random = new byte[64];
            new Random(7).NextBytes(random);

            // Random bytes and an empty file lead to different messages.
            Assert.Contains(Text("msg_InvalidFile"), ClickForPage(page, html, "btnUpload", random));
            Assert.Contains(Text("msg_EmptyFile"), ClickForPage(page, html, "btnUpload", new byte[0]));
            // The page Cancel returns to depends on type: 1 goes to the manager, 2 to the details
            // page and 4 to the UAN page, both with the same lid. Lid 5 is only carried through,
            // not looked up.
            Assert.EndsWith("/ccProductLicenseManager.aspx", ClickForRedirect(page, "btnCancel"));
            Assert.EndsWith("/ccProductDetails.aspx?lid=5", ClickForRedirect("ccUploadLicenseKey.aspx?type=2&lid=5", "btnCancel"));
            Assert.EndsWith("/ccUniqueActivationNumber.aspx?lid=5", ClickForRedirect("ccUploadLicenseKey.aspx?type=4&lid=5", "btnCancel"));
        }

        [Fact]
        public void OnlineActivationIsRefusedByTheLicensingServer()
        {
            License trial = AddTrial("PageTrial");
            string html = Get("ccProductActivation.aspx?lid=" + trial.Id);
            // A trial with no key shows the empty-key message and a disabled Activate button.
            // Leaving out lid shows the not-found message.
            Assert.Contains(Text("msg_CannotActivateKeyEmpty"), html);
            Assert.Matches("name=\"btnActivate\"[^>]*disabled", html);
            Assert.Contains(Text("msg_LidNotFound"), Get("ccProductActivation.aspx"));

            // A full license with a key and an order id enables the Activate button.
            License keyed = AddTrial("PageKeyed");
            keyed.Edition = LicenseEdition.Full;
            keyed.Plk = "plk-set-in-the-store";
            keyed.OrderId = "ORDER-1";
            keyed.Update(false);
            string page = "ccProductActivation.aspx?lid=" + keyed.Id;
            html = Get(page);
            Assert.Contains(Text("pa_text_NotActivated"), html);
            Assert.DoesNotMatch("name=\"btnActivate\"[^>]*disabled", html);

            // The refused activation shows the failure message, and the stored status becomes
            // OnlineActivationFailed.
            Assert.Contains(Text("msg_ActivationFailed"), ClickForPage(page, html, "btnActivate"));
            Assert.Equal(LicenseStatus.OnlineActivationFailed, LicenseCollection.GetLicense(keyed.Id, Token).Status);
        }

        [Fact]
        public void OfflineActivationShowsTheUan()
        {
            License license = AddTrial("PageOffline");
            string page = "ccUniqueActivationNumber.aspx?lid=" + license.Id;
            string html = Get(page);
            Assert.Contains("href=\"ccUploadLicenseKey.aspx?type=2&amp;lid=" + license.Id + "\"", html);

            // The UAN the page generates matches GenerateUan here because the test and the host
            // share one farm folder.
            Assert.Contains("value=\"" + license.GenerateUan() + "\"", ClickForPage(page, html, "btnGenerateUan"));
        }

        [Fact]
        public void RefreshQueuesTheFilesJobOnce()
        {
            // Removing any queued files job first means the first click has to create one.
            foreach (SPJobDefinition job in SPWebService.ContentService.JobDefinitions.Where(job => job.Name == Constants.OneTimeJobdefinitionName))
            {
                job.Delete();
            }

            string html = Get("ccRefreshLicenses.aspx");

            // The first click creates the job. The second finds it and reports it as already
            // present.
            Assert.Contains(Text("rl_timerjob_Created"), ClickForPage("ccRefreshLicenses.aspx", html, "btnRefresh"));
            Assert.Single(SPWebService.ContentService.JobDefinitions, job => job.Name == Constants.OneTimeJobdefinitionName);
            Assert.Contains(Text("rl_timerjob_Present"), ClickForPage("ccRefreshLicenses.aspx", html, "btnRefresh"));
        }

        [Fact]
        public void AboutClosesToTheOperationsPage()
        {
            // Close redirects to the operations page, and that page links to the license manager.
            Assert.Equal("/_admin/operations.aspx", ClickForRedirect("ccAbout.aspx", "btnClose"));
            Assert.Contains("ccProductLicenseManager.aspx", Client.GetStringAsync("http://127.0.0.1:8080/_admin/operations.aspx").Result);
        }
    }
}
