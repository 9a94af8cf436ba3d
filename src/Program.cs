/*
 * Runs a command-line client that loads settings from an optional properties/appsettings.json,
 * binds them to ClientOptions and resolves an ApiService from a dependency injection container.
 * Main scans the arguments once. Flags choose the operation and decide which list or field the
 * following plain values fill. It then calls at most one ApiService method, picked in a fixed
 * priority order, passing the collected cars, sifs, output folder and optional date bounds. The
 * elapsed time is printed at the end whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace BraroTor
{
    class Program
    {
        /// <summary>
        /// Binds the whole configuration root to ClientOptions, so settings at the top level of the
        /// JSON file map onto its properties. ApiService is transient, so each resolution builds a
        /// new instance.
        /// </summary>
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
                .SetBasePath(Directory.GetCurrentDirectory() + "//properties")
                .AddJsonFile("appsettings.json", true, true)
                .Build();

            // Create service collection
            var services = new ServiceCollection();
            // Registrations must be in place before the provider is built further down, or
            // ApiService cannot be resolved.
            ConfigureServices(services, config);

            #region Arguments

            // The *Option flags choose the operation dispatched after parsing. The *Text flags
            // mark which variable the next non-flag argument feeds.
            var carOption = false;
            var frigoOption = false;
            var infoOption = false;

            var summaryOption = false;
            var slaughterhouseSummaryOption = false;

            var carText = false;
            string outFolderPath = "";

            var cars = new List<string>();
            var sifs = new List<string>();

            var frigoText = false;
            var outText = false;

            var bpText = false;
            var epText = false;

            // Null means no bound was given or no later value parsed, and it is passed on as is.
            DateTime? bp = null;
            DateTime? ep = null;

            foreach (var arg in args)
            {
                // Flag matching ignores case and surrounding spaces, and every value below is read
                // from this lowercased form.
                var normalizedArg = arg.ToLower().Trim();
                if (normalizedArg == "-property" || normalizedArg == "-propriedade")
                {
                    carOption = true;
                    carText = true;

                    outText = false;

                    frigoOption = false;
                }
                else if (normalizedArg == "-slaughterhouse" || normalizedArg == "-frigorifico")
                {
                    frigoOption = true;
                    carOption = false;

                    carText = false;
                    frigoText = true;
                    outText = false;
                }
                else if (normalizedArg == "-property-summary" || normalizedArg == "-propriedade-resumo")
                {
                    frigoOption = false;
                    carOption = false;
                    carText = true;
                    frigoText = false;
                    outText = false;
                    summaryOption = true;
                }
                else if (normalizedArg == "-slaughterhouse-summary" || normalizedArg == "-frigorifico-resumo")
                {
                    frigoOption = false;
                    carOption = false;
                    carText = false;
                    frigoText = true;
                    outText = false;
                    summaryOption = false;
                    slaughterhouseSummaryOption = true;
                }
                else if (normalizedArg == "-car")
                {
                    // Clears carOption and summaryOption, so "-car" after "-property" or
                    // "-property-summary" cancels those modes. It only redirects later values into
                    // cars.
                    carOption = false;
                    carText = true;
                    frigoText = false;
                    outText = false;
                    summaryOption = false;
                }
                else if (normalizedArg == "-out")
                {
                    // Only carText is cleared here, so an earlier frigoText, bpText or epText
                    // still takes precedence for the next value.
                    carText = false;
                    outText = true;
                }
                else if (normalizedArg == "-bp-start")
                {
                    carText = false;
                    outText = false;
                    // Stays set until another flag, so every following argument is tried as a
                    // start date.
                    bpText = true;
                    epText = false;
                }
                else if (normalizedArg == "-bp-end")
                {
                    carText = false;
                    outText = false;
                    bpText = false;
                    epText = true;
                }
                else if (normalizedArg == "-information" || normalizedArg == "-informacao")
                {
                    infoOption = true;
                    carText = false;
                    outText = false;
                    
                }

                else if (frigoText)
                {
                    // Only the first argument after the slaughterhouse flags is read, because
                    // frigoText is cleared below. Extra codes must be comma-separated in that one
                    // argument.
                    var values = normalizedArg.Split(',').ToList();
                    foreach (var value in values)
                    {
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            sifs.Add(value.Trim().ToUpper());
                        }
                    }
                    frigoText = false;
                }

                else if (carText)
                {
                    // carText stays on, so values may be spread over many arguments. Example:
                    // "-property", "ab1, cd2", "ef3" gives cars AB1, CD2 and EF3.
                    var values = normalizedArg.Split(',').ToList();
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
                    // A later value replaces an earlier one, since outText is never cleared by a
                    // value.
                    outFolderPath = normalizedArg;
                }
                else if (bpText)
                {
                    // Parses with the current culture. Unparseable text is ignored, and the last
                    // valid date wins.
                    if (DateTime.TryParse(normalizedArg, out var bpconv))
                    {
                        bp = bpconv;
                    }
                }
                else if (epText)
                {
                    if (DateTime.TryParse(normalizedArg, out var epconv))
                    {
                        ep = epconv;
                    }
                }
            }

            #endregion

            // Timing starts after argument parsing, so it covers building the provider and the
            // chosen service call.
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            // Create service provider
            var serviceProvider = services.BuildServiceProvider();

            var worker = serviceProvider.GetService<ApiService>();


            // Only the first matching mode runs. For example, carOption wins even if
            // "-information" was also given.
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
                if (sifs.Any())
                {
                    worker.GetSlaughterhouseInformation(sifs, outFolderPath, cars, bp, ep);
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
                // Both summary downloads write files, so they need an existing directory. The
                // other modes receive outFolderPath unchecked, even when empty.
                if (string.IsNullOrWhiteSpace(outFolderPath) || !Directory.Exists(outFolderPath))
                {
                    Console.WriteLine("Error: [-out] Parameter must be a valid directory");
                }
                else
                {
                    // Blocks until the download finishes. A failure surfaces as an
                    // AggregateException from Wait.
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
                    // Only the first SIF is used, or null if none was given.
                    worker.DownloadSlaughterhouseSummaryFileAsync(sifs.FirstOrDefault(), outFolderPath, cars, bp, ep).Wait();
                }
            }
            else
            {
                Console.WriteLine("No valid option selected");
            }

            stopwatch.Stop();
            // Printed for every path, including the error and no-option messages.
            Console.WriteLine($"Got response in {stopwatch.ElapsedMilliseconds} ms");
        }
    }
}
