// A stand-in for the API server that BraroTor calls, which can't be had here. It signs in any non-empty
// user with a random token and answers the client's routes with data computed from data.json beside it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CoreApi;
using CoreApi.Message;
using CoreApi.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace BraroTor.Stubs
{
    public class ApiServer
    {
        private const int PageSize = 2;

        private readonly JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
        private readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();
        private JsonSerializerSettings jsonSettings;

        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        /// <summary>
        /// Builds the server with its routes; the setting Language (portuguese or english) names the members.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.Create(args);
            new ApiServer().Map(app);
            return app;
        }

        private void Map(WebApplication app)
        {
            if ((app.Configuration["Language"] ?? "portuguese").ToLower() == "portuguese")
            {
                jsonSettings = new JsonSerializerSettings { ContractResolver = PortugueseContractResolver.Instance };
            }
            else
            {
                jsonSettings = new JsonSerializerSettings { ContractResolver = new DefaultContractResolver() };
            }

            app.Use(async (context, next) =>
            {
                var authorization = context.Request.Headers.Authorization.ToString();
                if (context.Request.Method == "GET" && !(authorization.StartsWith("Bearer ") && tokens.ContainsKey(authorization.Substring(7))))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next();
            });

            app.MapPost("/api/jwt", async (HttpRequest request) =>
            {
                var body = JsonConvert.DeserializeObject<ApiAuthorizationRequest>(await new StreamReader(request.Body).ReadToEndAsync(), jsonSettings);
                if (string.IsNullOrEmpty(body?.Token))
                {
                    return Results.Unauthorized();
                }
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = true;
                return Json(new JwtTokenResponse { access_token = token, expires_in = 3600 });
            });

            app.MapGet("/api/informacao", () => Json(new BaseResponse<ApiInformation, ApiInformation>
            {
                Success = true,
                Response = new ApiInformation { Version = "v21", LastUpdate = data["transits"].Max(t => (DateTime)t["date"]) }
            }));

            foreach (var version in new[] { "v10", "v20", "v21" })
            {
                app.MapGet($"/api/{version}/propriedade", (HttpRequest request) =>
                {
                    var (start, end) = Period(request);
                    var cars = Page(request, "carnumbers", CarNumbers(), out var pageNum, out var hasMore);
                    return Json(new BaseResponse<PropertyRequest, PropertyResponse<PropertyJsonBase>>
                    {
                        Request = new PropertyRequest(),
                        Success = true,
                        Response = new PropertyResponse<PropertyJsonBase> { PageNum = pageNum, HasMore = hasMore, Properties = cars.Select(car => Property(version, car, start, end)).ToList() }
                    });
                });

                app.MapGet($"/api/{version}/frigorifico", (HttpRequest request) =>
                {
                    var (start, end) = Period(request);
                    var sifs = Page(request, "sifs", data["slaughterhouses"].Values<string>(), out var pageNum, out var hasMore);
                    return Json(new BaseResponse<FrigorificoRequest, FrigorificoResponse<SlaughterhouseJsonBase>>
                    {
                        Request = new FrigorificoRequest(),
                        Success = true,
                        Response = new FrigorificoResponse<SlaughterhouseJsonBase> { PageNum = pageNum, HasMore = hasMore, Slaughterhouses = sifs.Select(sif => Slaughterhouse(version, sif, request, start, end)).ToList() }
                    });
                });
            }

            app.MapGet("/api/v10/propriedade-resumo", (HttpRequest request) =>
            {
                var (start, end) = Period(request);
                var csv = new StringBuilder("CarNumber,Embargo,Suppliers\n");
                foreach (var car in request.Query["carNumbers"].Where(CarNumbers().Contains))
                {
                    csv.Append($"{car},{Embargo(car)},{Suppliers(car, start, end).Count()}\n");
                }
                return Results.File(Encoding.UTF8.GetBytes(csv.ToString()), "text/csv", "propriedade-resumo.csv");
            });

            app.MapGet("/api/v10/frigorifico-resumo", (HttpRequest request) =>
            {
                var (start, end) = Period(request);
                string sif = request.Query["sif"];
                var csv = new StringBuilder("CarNumber,Embargo,Suppliers,EmbargoedSuppliers\n");
                foreach (var car in FilteredSuppliers(sif, request, start, end))
                {
                    var suppliers = Suppliers(car, start, end).ToList();
                    csv.Append($"{car},{Embargo(car)},{suppliers.Count},{suppliers.Count(s => Embargo(s) == "Sim")}\n");
                }
                return Results.File(Encoding.UTF8.GetBytes(csv.ToString()), "text/csv", $"frigorifico-resumo-{sif}.csv");
            });
        }

        private IResult Json(object value)
        {
            return Results.Content(JsonConvert.SerializeObject(value, jsonSettings), "application/json");
        }

        /// <summary>
        /// The period of bpStartDate and bpEndDate (MM/dd/yyyy); all dates when they are not given.
        /// </summary>
        private static (DateTime, DateTime) Period(HttpRequest request)
        {
            var format = CultureInfo.InvariantCulture;
            var start = DateTime.TryParseExact(request.Query["bpStartDate"], "MM/dd/yyyy", format, DateTimeStyles.None, out var bpStart) ? bpStart : DateTime.MinValue;
            var end = DateTime.TryParseExact(request.Query["bpEndDate"], "MM/dd/yyyy", format, DateTimeStyles.None, out var bpEnd) ? bpEnd : DateTime.MaxValue;
            return (start, end);
        }

        /// <summary>
        /// The page pageNum of the values asked under key that the data knows, in the order asked.
        /// </summary>
        private static List<string> Page(HttpRequest request, string key, IEnumerable<string> known, out int pageNum, out bool hasMore)
        {
            var asked = request.Query[key].Where(known.Contains).ToList();
            pageNum = int.TryParse(request.Query["pageNum"], out var num) ? num : 1;
            hasMore = asked.Count > pageNum * PageSize;
            return asked.Skip((pageNum - 1) * PageSize).Take(PageSize).ToList();
        }

        private IEnumerable<string> CarNumbers()
        {
            return data["properties"].Select(p => (string)p["carNumber"]);
        }

        private List<string> Embargos(string car)
        {
            return data["properties"].First(p => (string)p["carNumber"] == car)["embargos"].Values<string>().ToList();
        }

        private string Embargo(string car)
        {
            return Embargos(car).Any() ? "Sim" : "Não";
        }

        /// <summary>
        /// The properties with a transit to a CAR number or SIF in the period.
        /// </summary>
        private IEnumerable<string> Suppliers(string to, DateTime start, DateTime end)
        {
            return data["transits"]
                .Where(t => (string)t["to"] == to && (DateTime)t["date"] >= start && (DateTime)t["date"] <= end)
                .Select(t => (string)t["from"])
                .Distinct();
        }

        /// <summary>
        /// The suppliers of a slaughterhouse in the period, only those in carFilter when it is given.
        /// </summary>
        private IEnumerable<string> FilteredSuppliers(string sif, HttpRequest request, DateTime start, DateTime end)
        {
            var carFilter = request.Query["carFilter"];
            return Suppliers(sif, start, end).Where(car => carFilter.Count == 0 || carFilter.Contains(car));
        }

        private PropertyJsonBase Property(string version, string car, DateTime start, DateTime end)
        {
            var embargos = Embargos(car).Select(type => new EmbargoDetail { Type = type }).ToList();
            switch (version)
            {
                case "v10":
                    return new DirectPropertyV1 { CarNumber = car, Embargo = Embargo(car) };
                case "v20":
                    return new DirectPropertyV2 { CarNumber = car, Embargo = Embargo(car), Embargos = embargos };
                default:
                    var suppliers = Suppliers(car, start, end).Select(supplier => (DirectPropertyV2)Property("v20", supplier, start, end)).ToList();
                    return new DirectPropertyV21 { CarNumber = car, Embargo = Embargo(car), Embargos = embargos, Suppliers = suppliers };
            }
        }

        private SlaughterhouseJsonBase Slaughterhouse(string version, string sif, HttpRequest request, DateTime start, DateTime end)
        {
            var suppliers = FilteredSuppliers(sif, request, start, end).Select(car => Property(version, car, start, end));
            switch (version)
            {
                case "v10":
                    return new SlaughterhouseV1 { Sif = sif, Suppliers = suppliers.Cast<DirectPropertyV1>().ToList() };
                case "v20":
                    return new SlaughterhouseV2 { Sif = sif, Suppliers = suppliers.Cast<DirectPropertyV2>().ToList() };
                default:
                    return new SlaughterhouseV21 { Sif = sif, Suppliers = suppliers.Cast<DirectPropertyV21>().ToList() };
            }
        }
    }
}
