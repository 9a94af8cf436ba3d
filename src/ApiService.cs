/*
 * Drives the client's commands: each public method fetches a fresh JWT through the base class,
 * calls one API endpoint, and then prints the JSON reply to the console or writes it to a file.
 * Property and slaughterhouse queries choose an endpoint and response type from ApiVersion. They
 * then page through results, resending the request with a raised pageNum until the server reports
 * no more pages. Replies are read with the base class's server-language settings and written with
 * outputContractResolver, which is chosen from OutputLanguage. The query and download methods
 * catch failures and print "<Error>" and the message instead of rethrowing.
 */
using CoreApi;
using CoreApi.Message;
using CoreApi.Model;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BraroTor
{
    public class ApiService : BaseApiClientService
    {
        /// <summary>
        /// Holds the same options the base class reads; only OutputLanguage and ApiVersion are used
        /// here.
        /// </summary>
        private ClientOptions _options;
        /// <summary>
        /// Applied to every JSON written to the console or to an output file; set once at
        /// construction.
        /// </summary>
        public Newtonsoft.Json.Serialization.IContractResolver outputContractResolver;
        public ApiService(IOptions<ClientOptions> optionsAccessor) : base(optionsAccessor)
        {
            _options = optionsAccessor.Value;
            // The comparison ignores case, so any casing of "portuguese" selects the Portuguese
            // resolver, and every other value falls back to Newtonsoft's default naming. A null
            // OutputLanguage throws here.
            if (_options.OutputLanguage.ToLower() == ("portuguese"))
            {
                this.outputContractResolver = PortugueseContractResolver.Instance;
            }
            else
            {
                this.outputContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver();
            }
        }

        /// <summary>
        /// Prints the token as well as returning it; unlike the other operations, it lets request
        /// failures reach the caller.
        /// </summary>
        public string GetJwtToken()
        {
            var token = GetNewToken();
            System.Console.WriteLine("Token: " + token);
            return token;
        }

        public void GetApiInformation(string outputFile)
        {
            // The token is requested outside the try block, so an exception from the login request
            // is not caught by this method.
            string token = GetNewToken();
            try
            {
                // No query parameters are passed, so the request URL becomes "/api/informacao?"; a
                // non-success status throws into the catch below.
                var response = Get<BaseResponse<ApiInformation, ApiInformation>>(
                    "informacao",
                    parameters: new Dictionary<string, List<string>>(),
                    token: token);


                // A null or blank path selects console output; otherwise the file is created or
                // overwritten.
                if (String.IsNullOrWhiteSpace(outputFile))
                {
                    System.Console.WriteLine("");
                    System.Console.WriteLine("Response: ");
                    Console.WriteLine(JsonConvert.SerializeObject(response, new JsonSerializerSettings { ContractResolver = this.outputContractResolver }));
                    System.Console.WriteLine("");
                }
                else
                {
                    using (StreamWriter file = File.CreateText(outputFile))
                    {
                        JsonSerializer serializer = new JsonSerializer { ContractResolver = this.outputContractResolver };
                        serializer.Serialize(file, response);
                    }
                    System.Console.WriteLine($"Finished writing data to {outputFile}");
                }

            }
            catch (Exception e)
            {
                System.Console.WriteLine("<Error>");
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Shared paging loop for property queries, where T is the version-specific property shape.
        /// Each pass sends the current pageNum and appends the reply to returnList. On success it
        /// copies PageNum + 1 into the next request and continues while HasMore is true; for
        /// example, a reply with PageNum 2 and HasMore true makes the next request carry pageNum=3.
        /// In console mode each page is printed as it arrives; in file mode all collected replies
        /// are written after the loop.
        /// </summary>
        private void GetPropertyInformation<T>(string endpoint, List<string> carNumbers, string outputFile, DateTime? bpStartDate, DateTime? bpEndDate) where T : PropertyJsonBase
        {
            string token = GetNewToken();
            // Each car number becomes its own repeated carnumbers key, and paging always starts at
            // page 1.
            var additionalParameters = new Dictionary<string, List<string>>{
                {"carnumbers",carNumbers },
                {"pageNum",new List<string>{"1"} }
            };

            // Dates are sent only when both bounds are given; a single bound is dropped silently.
            // Each is formatted month, day, then four-digit year.
            if (bpStartDate != null && bpEndDate != null)
            {
                additionalParameters.Add("bpStartDate", new List<string> { bpStartDate.Value.ToString("MM/dd/yyyy") });
                additionalParameters.Add("bpEndDate", new List<string> { bpEndDate.Value.ToString("MM/dd/yyyy") });
            }

            try
            {
                var returnList = new List<BaseResponse<PropertyRequest, PropertyResponse<T>>>();
                bool repeat = true;
                System.Console.WriteLine("");
                System.Console.WriteLine("Getting data...");
                System.Console.WriteLine("");

                while (repeat)
                {
                    var response = Get<BaseResponse<PropertyRequest, PropertyResponse<T>>>(endpoint, parameters: additionalParameters, token: token);
                    // The reply is stored before it is checked, so an unsuccessful page also ends
                    // up in the written list.
                    returnList.Add(response);
                    // A null Response or Success false stops paging; pages already collected are
                    // kept.
                    if (response.Response != null && response.Success)
                    {
                        System.Console.WriteLine("Received response for page " + response.Response.PageNum);
                        repeat = response.Response.HasMore;
                        // The next page number comes from the server's PageNum rather than a local
                        // counter, so the loop follows whatever numbering the server reports.
                        additionalParameters["pageNum"] = new List<string> { (response.Response.PageNum + 1).ToString() };
                    }
                    else
                    {
                        System.Console.WriteLine("Something went wrong...No response received");
                        break;
                    }
                    if (String.IsNullOrWhiteSpace(outputFile))
                    {
                        System.Console.WriteLine("");
                        System.Console.WriteLine("Response: ");
                        Console.WriteLine(JsonConvert.SerializeObject(response, new JsonSerializerSettings { ContractResolver = this.outputContractResolver }));
                        System.Console.WriteLine("");
                        // In console mode this returns after the final page, so the file-writing
                        // step below is skipped.
                        if (!repeat) return;
                    }
                }
                // Reached in file mode once paging ends; it serialises the whole reply of every
                // page, not only the payloads.
                using (StreamWriter file = File.CreateText(outputFile))
                {
                    JsonSerializer serializer = new JsonSerializer { ContractResolver = this.outputContractResolver };
                    serializer.Serialize(file, returnList);
                }
                System.Console.WriteLine($"Finished writing data to {outputFile}");
                return;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("<Error>");
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Gets the property information for one or more car numbers, following all result pages.
        /// </summary>
        /// <param name="carNumbers">A list containing all the car numbers that should be returned.</param>
        /// <param name="outputFile">if a File is not provided the response will be displayed at the Console output </param>        
        public void GetPropertyInformation(List<string> carNumbers, string outputFile, DateTime? bpStartDate, DateTime? bpEndDate)
        {
            // Versions are matched exactly and case-sensitively: "v21" and "v20" pick their own
            // endpoints and types, and any other value, including the default "v10", uses the v10
            // endpoint.
            switch (_options.ApiVersion)
            {
                case ("v21"):
                    GetPropertyInformation<DirectPropertyV21>("v21/propriedade", carNumbers, outputFile, bpStartDate, bpEndDate);
                    break;
                case ("v20"):
                    GetPropertyInformation<DirectPropertyV2>("v20/propriedade", carNumbers, outputFile, bpStartDate, bpEndDate);
                    break;
                default:
                    GetPropertyInformation<DirectPropertyV1>("v10/propriedade", carNumbers, outputFile, bpStartDate, bpEndDate);
                    break;
            }
        }

        /// <summary>
        /// Dispatches by ApiVersion like the property query, except that an unrecognised version
        /// falls through to the v20 endpoint and only "v10" selects v10.
        /// </summary>
        public void GetSlaughterhouseInformation(List<string> sifs, string outputFile, List<string> carNumbers, DateTime? bpStartDate, DateTime? bpEndDate)
        {
            switch (_options.ApiVersion)
            {
                case ("v21"):

                    // Only this branch uses the returned value, which is the Response of the first
                    // page alone.
                    var response = GetSlaughterhouseInformation<SlaughterhouseV21>("v21/frigorifico", sifs, outputFile, carNumbers, bpStartDate, bpEndDate);
                    // Stops when the query failed (null) or found no slaughterhouses, because the
                    // statistics below read the first entry.
                    if (response == null || !response.Slaughterhouses.Any()) break;
                    // For the first slaughterhouse, each supplier group x yields
                    // "x.CarNumber,y.CarNumber" strings for its suppliers y whose Embargo is "Sim"
                    // and that have an embargo of type list (case-insensitive). These are
                    // de-duplicated within the group; the printed count then removes blanks and
                    // de-duplicates across groups.
                    var embargoDetailsList = response.Slaughterhouses.First().Suppliers.SelectMany(x => x.Suppliers.Where(y => y.Embargo == "Sim" && y.Embargos.Any(z => z.Type.ToLower() == "list")).Select(y => $"{x.CarNumber},{y.CarNumber}").Distinct()).ToList();
                    Console.WriteLine($"Distinct List Embargos: {embargoDetailsList.Where(x => !String.IsNullOrWhiteSpace(x)).Distinct().Count()}");

                    // Same pairing, restricted to embargoes of type map.
                    embargoDetailsList = response.Slaughterhouses.First().Suppliers.SelectMany(x => x.Suppliers.Where(y => y.Embargo == "Sim" && y.Embargos.Any(z => z.Type.ToLower() == "map")).Select(y => $"{x.CarNumber},{y.CarNumber}").Distinct()).ToList();
                    Console.WriteLine($"Distinct Map Embargos: {embargoDetailsList.Where(x => !String.IsNullOrWhiteSpace(x)).Distinct().Count()}");

                    // Keeps all embargoed pairs regardless of type; the loop below prints this
                    // list, where duplicates across groups remain.
                    embargoDetailsList = response.Slaughterhouses.First().Suppliers.SelectMany(x => x.Suppliers.Where(y => y.Embargo == "Sim").Select(y => $"{x.CarNumber},{y.CarNumber}").Distinct()).ToList();
                    Console.WriteLine($"Distinct Embargos: {embargoDetailsList.Where(x => !String.IsNullOrWhiteSpace(x)).Distinct().Count()}");

                    foreach (var cn in embargoDetailsList)
                    {
                        Console.WriteLine(cn);
                    }
                    break;
                case ("v10"):
                    GetSlaughterhouseInformation<SlaughterhouseV1>("v10/frigorifico", sifs, outputFile, carNumbers, bpStartDate, bpEndDate);
                    break;
                default:
                    GetSlaughterhouseInformation<SlaughterhouseV2>("v20/frigorifico", sifs, outputFile, carNumbers, bpStartDate, bpEndDate);
                    break;
            }


        }

        /// <summary>
        /// Runs the same paging loop as the property query, but returns the first page's Response
        /// (null after a caught exception) so the dispatcher can inspect it. The sifs values are
        /// sent as repeated sifs keys.
        /// </summary>
        public FrigorificoResponse<T> GetSlaughterhouseInformation<T>(string endpoint, List<string> sifs, string outputFile, List<string> carNumbers, DateTime? bpStartDate, DateTime? bpEndDate) where T : SlaughterhouseJsonBase
        {
            string token = GetNewToken();
            var additionalParameters = new Dictionary<string, List<string>>{
                {"sifs",sifs },
                {"pageNum",new List<string>{"1"} }
            };

            if (bpStartDate != null && bpEndDate != null)
            {
                additionalParameters.Add("bpStartDate", new List<string> { bpStartDate.Value.ToString("MM/dd/yyyy") });
                additionalParameters.Add("bpEndDate", new List<string> { bpEndDate.Value.ToString("MM/dd/yyyy") });
            }

            // A null or empty car list sends no carFilter key at all.
            if (carNumbers != null && carNumbers.Any())
            {
                additionalParameters.Add("carFilter", carNumbers);
            }

            try
            {
                var returnList = new List<BaseResponse<FrigorificoRequest, FrigorificoResponse<T>>>();
                bool repeat = true;
                System.Console.WriteLine("");
                System.Console.WriteLine("Getting data...");
                System.Console.WriteLine("");

                while (repeat)
                {
                    var response = Get<BaseResponse<FrigorificoRequest, FrigorificoResponse<T>>>(endpoint, parameters: additionalParameters, token: token);
                    returnList.Add(response);
                    if (response.Response != null && response.Success)
                    {
                        Console.WriteLine("Received response for page " + response.Response.PageNum);
                        repeat = response.Response.HasMore;
                        additionalParameters["pageNum"] = new List<string> { (response.Response.PageNum + 1).ToString() };
                    }
                    else
                    {
                        System.Console.WriteLine("Something went wrong...No response received");
                        break;
                    }
                    if (String.IsNullOrWhiteSpace(outputFile))
                    {
                        System.Console.WriteLine("");
                        System.Console.WriteLine("Response: ");
                        Console.WriteLine(JsonConvert.SerializeObject(response, new JsonSerializerSettings { ContractResolver = this.outputContractResolver }));
                        System.Console.WriteLine("");
                        // In console mode this returns the first page after printing the last one,
                        // and no file is written.
                        if (!repeat) return returnList.First().Response;
                    }
                }
                if (returnList != null)
                {
                    using (StreamWriter file = File.CreateText(outputFile))
                    {
                        JsonSerializer serializer = new JsonSerializer { ContractResolver = this.outputContractResolver };
                        serializer.Serialize(file, returnList);
                    }
                }
                System.Console.WriteLine($"Finished writing data to {outputFile}");
                // File mode also returns only the first page's payload, even though all pages were
                // written.
                return returnList?.First().Response;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("<Error>");
                System.Console.WriteLine(e.Message);
                // This null is what makes the v21 dispatcher skip its statistics.
                return null;
            }
        }

        /// <summary>
        /// Saves the v10 property summary file. outputFile serves as the target directory, and the
        /// file name comes from the server's Content-Disposition header.
        /// </summary>
        public async Task DownloadPropertySummaryFileAsync(List<string> carNumbers, string outputFile, DateTime? bpStartDate, DateTime? bpEndDate)
        {
            string token = GetNewToken();
            // The key here is carNumbers, whereas the paged query sends carnumbers; pageNum 1 is
            // sent, but no further pages are requested.
            var additionalParameters = new Dictionary<string, List<string>>{
                {"carNumbers",carNumbers },
                {"pageNum",new List<string>{"1"} }
            };

            if (bpStartDate != null && bpEndDate != null)
            {
                additionalParameters.Add("bpStartDate", new List<string> { bpStartDate.Value.ToString("MM/dd/yyyy") });
                additionalParameters.Add("bpEndDate", new List<string> { bpEndDate.Value.ToString("MM/dd/yyyy") });
            }

            try
            {
                System.Console.WriteLine("");
                System.Console.WriteLine("Getting data...");
                System.Console.WriteLine("");
                await DownloadFileAsync("v10/propriedade-resumo", additionalParameters, token, outputFile);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("<Error>");
                System.Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Saves the v10 summary for a single sif value into the outputFile directory; unlike the
        /// paged query, it sends no pageNum.
        /// </summary>
        public async Task DownloadSlaughterhouseSummaryFileAsync(string sif, string outputFile, List<string> carNumbers, DateTime? bpStartDate, DateTime? bpEndDate)
        {
            string token = GetNewToken();
            var additionalParameters = new Dictionary<string, List<string>>{
                {"sif",new List<string>{sif}}
            };

            if (carNumbers != null && carNumbers.Any())
            {
                additionalParameters.Add("carFilter", carNumbers);
            }

            if (bpStartDate != null && bpEndDate != null)
            {
                additionalParameters.Add("bpStartDate", new List<string> { bpStartDate.Value.ToString("MM/dd/yyyy") });
                additionalParameters.Add("bpEndDate", new List<string> { bpEndDate.Value.ToString("MM/dd/yyyy") });
            }

            try
            {
                System.Console.WriteLine("");
                System.Console.WriteLine("Getting data...");
                System.Console.WriteLine("");
                await DownloadFileAsync("v10/frigorifico-resumo", additionalParameters, token, outputFile);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("<Error>");
                System.Console.WriteLine(e.Message);
            }
        }
    }
}
