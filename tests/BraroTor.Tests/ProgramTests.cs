/*
 * Runs the client program end to end. For each test, StubServerFixture writes ClientOptions and
 * invokes the entry point with command-line arguments. The test then checks the captured console
 * text, or the files written to the fixture's folder, which Run makes the current directory. JSON
 * results come from console lines that begin with "{", one object per page, so the server's paging
 * of two items a page shows up as several lines. IClassFixture gives every test in the class the
 * same server and folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CoreApi.Message;
using CoreApi.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BraroTor.Tests
{
    /// <summary>
    /// Runs each job of the program against the stand-in server and its data.json.
    /// </summary>
    public class ProgramTests : IClassFixture<StubServerFixture>
    {
        /// <summary>
        /// Car numbers known to the server's data.json; the suppliers, embargoes and counts the
        /// tests expect are stated in terms of them.
        /// </summary>
        private const string Car1 = "MT-5103403-0001";
        private const string Car2 = "MT-5103403-0002";
        private const string Car3 = "MT-5103403-0003";
        private const string Car4 = "PA-1500602-0004";
        private const string Car5 = "PA-1500602-0005";

        private readonly StubServerFixture stub;

        public ProgramTests(StubServerFixture stub)
        {
            this.stub = stub;
        }

        private static JObject Printed(string output)
        {
            return PrintedPages(output).First();
        }

        private static List<JObject> PrintedPages(string output)
        {
            // Splits on '\n' only and treats a line as JSON when it starts with '{', so each page
            // has to be printed on a single line to be found.
            return output.Split('\n').Where(line => line.StartsWith("{")).Select(JObject.Parse).ToList();
        }

        [Fact]
        public void InformacaoPrintsOrWritesTheVersionAndTheLastUpdate()
        {
            var printed = Printed(stub.Run(stub.Options(), "-informacao"));
            Assert.Equal("v21", (string)printed["Response"]["Version"]);
            // The server reports the latest transit date in its data as LastUpdate, so this value
            // changes if data.json gains a later transit.
            Assert.Equal(new DateTime(2026, 6, 15), (DateTime)printed["Response"]["LastUpdate"]);

            Assert.Contains("Finished writing data to info.json", stub.Run(stub.Options(), "-informacao", "-out", "info.json"));
            Assert.Equal(printed.ToString(), JObject.Parse(File.ReadAllText(Path.Combine(stub.Folder, "info.json"))).ToString());
        }

        [Theory]
        [InlineData("v10", false, false)]
        [InlineData("v20", true, false)]
        [InlineData("v21", true, true)]
        public void PropriedadePrintsEveryPageInTheShapeOfItsVersion(string version, bool hasEmbargos, bool hasSuppliers)
        {
            // Cars may be joined by commas or given as separate arguments. Five cars at two a page
            // give three pages, and on page 3 HasMore is 5 > 3 * 2, which is false.
            var output = stub.Run(stub.Options(version), "-propriedade", $"{Car1},{Car2}", Car3, Car4, Car5);

            Assert.Contains($"Requesting information from /api/{version}/propriedade?", output);
            var pages = PrintedPages(output);
            Assert.Equal(new[] { Car1, Car2, Car3, Car4, Car5 }, pages.SelectMany(p => p["Response"]["Properties"]).Select(p => (string)p["CarNumber"]));
            Assert.False((bool)pages.Last()["Response"]["HasMore"]);
            var page = pages[0]["Response"];
            Assert.Equal("Sim", (string)page["Properties"][0]["Embargo"]);
            // Car1 is embargoed. Embargos is absent from v10 JSON, and Suppliers is absent from
            // v10 and v20, so the indexer yields null there.
            Assert.Equal(hasEmbargos, page["Properties"][0]["Embargos"] != null);
            Assert.Equal(hasSuppliers, page["Properties"][0]["Suppliers"] != null);
        }

        [Fact]
        public void PropriedadeWritesEveryPageWithTheSuppliersOfThePeriod()
        {
            // The period is given here as yyyy-MM-dd, while the server reads bpStartDate and
            // bpEndDate as MM/dd/yyyy.
            stub.Run(stub.Options(), "-propriedade", Car1, Car2, Car3, Car4, Car5, "-bp-start", "2026-01-01", "-bp-end", "2026-12-31", "-out", "properties.json");

            // With -out, every page goes into one JSON array in the file instead of one console
            // line per page.
            var pages = JArray.Parse(File.ReadAllText(Path.Combine(stub.Folder, "properties.json")));
            Assert.Equal(new[] { Car1, Car2, Car3, Car4, Car5 }, pages.SelectMany(p => p["Response"]["Properties"]).Select(p => (string)p["CarNumber"]));
            Assert.False((bool)pages.Last["Response"]["HasMore"]);
            Assert.Equal(new[] { Car2, Car4 }, pages[0]["Response"]["Properties"][0]["Suppliers"].Select(s => (string)s["CarNumber"]));
        }

        [Fact]
        public void FrigorificoV21CountsTheEmbargoesOfTheFilteredSuppliersInThePeriod()
        {
            var output = stub.Run(stub.Options(), "-frigorifico", "1001", "-car", $"{Car1},{Car3}", "-bp-start", "2026-01-01", "-bp-end", "2026-12-31");

            Assert.Contains("Distinct List Embargos: 2\n", output);
            Assert.Contains("Distinct Map Embargos: 2\n", output);
            // These three pairs match the frigorifico-resumo test below for the same SIF, filter
            // and period, where Car1 has 2 embargoed suppliers and Car3 has 1.
            Assert.Contains($"Distinct Embargos: 3\n{Car1},{Car2}\n{Car1},{Car4}\n{Car3},{Car1}\n", output);
        }

        [Fact]
        public void FrigorificoV21PrintsEveryPageAndCountsTheFirstSlaughterhouseOrNone()
        {
            var output = stub.Run(stub.Options(), "-frigorifico", "1001,2002,3003");

            // Three SIFs at two a page come back over two printed pages, in the order they were
            // asked for.
            Assert.Equal(new[] { "1001", "2002", "3003" }, PrintedPages(output).SelectMany(p => p["Response"]["Slaughterhouses"]).Select(s => (string)s["Sif"]));
            Assert.Contains("Distinct Embargos: 6\n", output);

            // The server drops a SIF its data lacks, so the page is empty and no count lines are
            // printed.
            output = stub.Run(stub.Options(), "-frigorifico", "9999");
            Assert.Empty(Printed(output)["Response"]["Slaughterhouses"]);
            Assert.DoesNotContain("Distinct", output);
        }

        [Fact]
        public void PropriedadeResumoSavesTheServersFileIntoTheOutFolder()
        {
            stub.Run(stub.Options(), "-propriedade-resumo", $"{Car1},{Car3}", Car5, "-bp-start", "2026-01-01", "-bp-end", "2026-12-31", "-out", ".");

            Assert.Equal(new[] { "CarNumber,Embargo,Suppliers", $"{Car1},Sim,2", $"{Car3},Não,2", $"{Car5},Não,1" },
                File.ReadAllLines(Path.Combine(stub.Folder, "propriedade-resumo.csv")));
        }

        [Fact]
        public void FrigorificoResumoSavesTheServersFileIntoTheOutFolder()
        {
            stub.Run(stub.Options(), "-frigorifico-resumo", "1001", "-car", $"{Car1},{Car3}", "-bp-start", "2026-01-01", "-bp-end", "2026-12-31", "-out", ".");

            // Suppliers counts the distinct senders of transits to each filtered car in the
            // period. EmbargoedSuppliers counts those senders whose own data lists an embargo:
            // Car1 has 2 of 2 and Car3 has 1 of 2.
            Assert.Equal(new[] { "CarNumber,Embargo,Suppliers,EmbargoedSuppliers", $"{Car1},Sim,2,2", $"{Car3},Não,2,1" },
                File.ReadAllLines(Path.Combine(stub.Folder, "frigorifico-resumo-1001.csv")));
        }

        [Fact]
        public async Task OutputLanguageAndServerLanguageChooseTheMemberNames()
        {
            var options = stub.Options();
            options.OutputLanguage = "portuguese";
            // OutputLanguage portuguese makes the printed JSON use the resolver's names, such as
            // resposta and versao.
            Assert.Equal("v21", (string)Printed(stub.Run(options, "-informacao"))["resposta"]["versao"]);

            // A second server whose members carry English names. Setting ServerLanguage to english
            // lets the client read them, and the finally block stops the server even if an
            // assertion fails.
            var englishServer = StubServerFixture.StartServer("english");
            try
            {
                options = stub.Options();
                options.ApiUrl = englishServer.Urls.First();
                options.ServerLanguage = "english";
                Assert.Equal("v21", (string)Printed(stub.Run(options, "-informacao"))["Response"]["Version"]);
            }
            finally
            {
                await englishServer.StopAsync();
            }
        }

        [Fact]
        public void GetJwtTokenReturnsTheTokenThatTheServerIssued()
        {
            var service = new ApiService(Microsoft.Extensions.Options.Options.Create(stub.Options()));
            string token = null;

            var output = StubServerFixture.Capture(() => token = service.GetJwtToken());
            Assert.False(string.IsNullOrEmpty(token));
            Assert.Equal($"Token: {token}\n", output);
            var parameters = new Dictionary<string, List<string>>();
            Assert.True(service.Get<BaseResponse<ApiInformation, ApiInformation>>("informacao", parameters, token).Success);
            // The server's middleware answers 401 to any GET whose bearer token it never issued,
            // and Get surfaces that status as an Exception with this message.
            var refused = Assert.Throws<Exception>(() => service.Get<BaseResponse<ApiInformation, ApiInformation>>("informacao", parameters, "not-issued"));
            Assert.Equal("Server Responded: 401 - Unauthorized", refused.Message);
        }

        [Theory]
        [InlineData("The property option requires one or more car numbers to be specified.", "-propriedade")]
        [InlineData("The slaughterhouse option requires one or more car numbers to be specified.", "-frigorifico")]
        [InlineData("No valid option selected")]
        [InlineData("Error: [-out] Parameter must be a valid directory", "-propriedade-resumo", Car1)]
        [InlineData("Error: [-out] Parameter must be a valid directory", "-frigorifico-resumo", "1001", "-out", "missing")]
        public void ProgramChecksItsOptions(string message, params string[] args)
        {
            // Each bad command line must print its message as the very first line and stop before
            // any request. The relative "missing" is resolved against the fixture folder, which
            // has no such directory.
            var output = stub.Run(stub.Options(), args);
            Assert.StartsWith(message + "\n", output);
            Assert.DoesNotContain("Requesting information", output);
        }
    }
}
