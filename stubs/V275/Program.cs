// Stand-in for the V275 inspection program, which can't be had on this machine. It takes the
// arguments that the service builds ("root=..." "process=system" "webPort=..." "install=..."
// "data=..." and optionally "log=..." "debugPause=..."), prints them, and serves on
// 127.0.0.1:<webPort> the requests that the service and the tray app make:
//   GET /ocr/product                                       200
//   PUT /api/printinspection/system/shutdown               200, then the program exits
//   GET /api/printinspection/devices                       the device list read from <data>/devices.json
//   GET /api/printinspection/{enumeration}/connection      the node's connection state
//   PUT /api/printinspection/{enumeration}/connection/connect|disconnect
// With log=<folder> a line for each request is appended to <folder>/V275.log.
namespace V275
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.Json.Nodes;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;

    class Program
    {
        static void Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args)
            {
                Console.WriteLine("V275 argument: " + arg);
                int equals = arg.IndexOf('=');
                if (equals > 0)
                {
                    options[arg.Substring(0, equals)] = arg.Substring(equals + 1);
                }
            }

            string data = options.GetValueOrDefault("data", ".");
            JsonObject devices = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "devices.json"))).AsObject();
            Dictionary<int, JsonObject> nodes = devices["nodes"].AsArray().Select(n => n.AsObject())
                .ToDictionary(n => (int)n["enumeration"]);
            string logFile = options.ContainsKey("log") ? Path.Combine(options["log"], "V275.log") : null;

            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            WebApplication app = builder.Build();
            app.Urls.Add("http://127.0.0.1:" + options.GetValueOrDefault("webPort", "8080"));

            app.Use(async (context, next) =>
            {
                await next();
                string line = string.Format("{0:O} {1} {2}{3} {4}", DateTime.Now, context.Request.Method,
                    context.Request.Path, context.Request.QueryString, context.Response.StatusCode);
                Console.WriteLine(line);
                if (logFile != null)
                {
                    File.AppendAllText(logFile, line + Environment.NewLine);
                }
            });

            app.MapGet("/ocr/product", () => Results.Ok());
            app.MapPut("/api/printinspection/system/shutdown", () =>
            {
                app.Lifetime.StopApplication();
                return Results.Ok();
            });
            app.MapGet("/api/printinspection/devices", () => Results.Text(devices.ToJsonString(), "application/json"));
            app.MapGet("/api/printinspection/{enumeration}/connection", (int enumeration) =>
            {
                JsonObject node;
                if (!nodes.TryGetValue(enumeration, out node))
                {
                    return Results.NotFound();
                }
                return Results.Json(new { connected = (bool)node["connected"], communicating = (bool)node["connected"], mac = (string)node["cameraMac"] });
            });
            app.MapPut("/api/printinspection/{enumeration}/connection/{change:regex(^(connect|disconnect)$)}", (int enumeration, string change) =>
            {
                JsonObject node;
                if (!nodes.TryGetValue(enumeration, out node))
                {
                    return Results.NotFound();
                }
                node["connected"] = change == "connect";
                return Results.Ok();
            });

            Console.WriteLine("V275 stand-in listening on " + app.Urls.First());
            app.Run();
            Console.WriteLine("V275 stand-in shut down");
        }
    }
}
