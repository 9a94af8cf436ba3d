using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using CoreApi;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace BraroTor
{
    class Program
    {
        private static void ConfigureServices(IServiceCollection services, IConfiguration config)
        {
            // Add options support to DI
            services.AddOptions();

            // Configure our strongly typed options model
            services.Configure<ClientOptions>(config);

            // Register our service which depends on these options
            services.AddTransient<ApiService, ApiService>();
        }

        static void Main(string[] args)
        {
            // Build configuration
            var config = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory().ToString() + "//properties")
                .AddJsonFile("appsettings.json", true, true)
                .Build();

            // Create service collection
            var services = new ServiceCollection();
            ConfigureServices(services, config);

            #region Arguments

            var carOption = false;
            var frigoOption = false;
            var infoOption = false;

            var summaryOption = false;
            var slaughterhouseSummaryOption = false;

            var carText = false;
            string outFolderPath = "";

            var cars = new List<string>();
            var carriers = new List<string>();

            var frigoText = false;
            var outText = false;

            var bpText = false;
            var epText = false;

            DateTime? bp = null;
            DateTime? ep = null;

            var jsonSettings = new JsonSerializerSettings();
            jsonSettings.ContractResolver = PortugueseContractResolver.Instance;

            foreach (var arg in args)
            {
                var arg2 = arg.ToLower().Trim();
                if (arg2 == "-property" || arg2 == "-propriedade")
                {
                    carOption = true;
                    carText = true;

                    outText = false;

                    frigoOption = false;
                }
                else if (arg2 == "-slaughterhouse" || arg2 == "-frigorifico")
                {
                    frigoOption = true;
                    carOption = false;

                    carText = false;
                    frigoText = true;
                    outText = false;
                }
                else if (arg2 == "-property-summary" || arg2 == "-propriedade-resumo")
                {
                    frigoOption = false;
                    carOption = false;
                    carText = true;
                    frigoText = false;
                    outText = false;
                    summaryOption = true;
                }
                else if (arg2 == "-slaughterhouse-summary" || arg2 == "-frigorifico-resumo")
                {
                    frigoOption = false;
                    carOption = false;
                    carText = false;
                    frigoText = true;
                    outText = false;
                    summaryOption = false;
                    slaughterhouseSummaryOption = true;
                }
                else if (arg2 == "-car")
                {
                    carOption = false;
                    carText = true;
                    frigoText = false;
                    outText = false;
                    summaryOption = false;
                }
                else if (arg2 == "-out")
                {
                    carText = false;
                    outText = true;
                }
                else if (arg2 == "-bp-start")
                {
                    carText = false;
                    outText = false;
                    bpText = true;
                    epText = false;
                }
                else if (arg2 == "-bp-end")
                {
                    carText = false;
                    outText = false;
                    bpText = false;
                    epText = true;
                }
                else if (arg2 == "-information" || arg2 == "-informacao")
                {
                    infoOption = true;
                    carText = false;
                    outText = false;
                    
                }

                else if (frigoText)
                {
                    var values = arg2.Split(',').ToList();
                    foreach (var value in values)
                    {
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            carriers.Add(value.Trim().ToUpper());
                        }
                    }
                    frigoText = false;
                }

                else if (carText)
                {
                    var values = arg2.Split(',').ToList();
                    foreach (var value in values)
                    {
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            cars.Add(value.Trim().ToUpper());
                        }
                    }
                }

                else if (outText)
                {
                    outFolderPath = arg2;
                }
                else if (bpText)
                {
                    if (DateTime.TryParse(arg2, out var bpconv))
                    {
                        bp = bpconv;
                    }
                }
                else if (epText)
                {
                    if (DateTime.TryParse(arg2, out var epconv))
                    {
                        ep = epconv;
                    }
                }
            }

            #endregion

            var sw1 = new System.Diagnostics.Stopwatch();
            sw1.Start();

            // Create service provider
            var serviceProvider = services.BuildServiceProvider();

            var worker = serviceProvider.GetService<ApiService>();


            if (carOption)
            {
                if (cars.Any())
                {
                    worker.GetPropertyInformation(cars, outFolderPath, bp, ep);
                }
                else
                {
                    Console.WriteLine("The property option requires one or more car numbers to be specified.");
                }
            }
            else if (frigoOption)
            {
                if (carriers.Any())
                {
                    worker.GetSlaughterhouseInformation(carriers, outFolderPath, cars, bp, ep);
                }
                else
                {
                    Console.WriteLine("The slaughterhouse option requires one or more car numbers to be specified.");
                }
            }
            else if (infoOption )
            {
                worker.GetApiInformation(outFolderPath);
            }
            else if (summaryOption )
            {
                if (string.IsNullOrWhiteSpace(outFolderPath) || !Directory.Exists(outFolderPath))
                {
                    Console.WriteLine("Error: [-out] Parameter must be a valid directory");
                }
                else
                {
                    worker.DownloadPropertySummaryFileAsync(cars, outFolderPath, bp, ep).Wait();
                }
            }
            else if (slaughterhouseSummaryOption )
            {
                if (string.IsNullOrWhiteSpace(outFolderPath) || !Directory.Exists(outFolderPath))
                {
                    Console.WriteLine("Error: [-out] Parameter must be a valid directory");
                }
                else
                {
                    worker.DownloadSlaughterhouseSummaryFileAsync(carriers.FirstOrDefault(), outFolderPath, cars, bp, ep).Wait();
                }
            }
            else
            {
                Console.WriteLine("No valid option selected");
            }

            sw1.Stop();
            Console.WriteLine($"Got response in {sw1.ElapsedMilliseconds} ms");
        }
    }
}
