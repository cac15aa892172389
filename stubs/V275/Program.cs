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
    using System.Net;
    using System.Text;
    using System.Text.Json.Nodes;

    class Program
    {
        static int Main(string[] args)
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

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", options.GetValueOrDefault("webPort", "8080")));
            listener.Start();
            Console.WriteLine("V275 stand-in listening on " + listener.Prefixes.First());

            bool running = true;
            while (running)
            {
                HttpListenerContext context = listener.GetContext();
                string method = context.Request.HttpMethod;
                string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                int status = 200;
                string body = "";
                JsonObject node = null;
                int enumeration;
                if (path.Length > 3 && path[3] == "connection")
                {
                    // The node's routes are matched with its enumeration set aside.
                    if (!int.TryParse(path[2], out enumeration) || !nodes.TryGetValue(enumeration, out node))
                    {
                        status = 404;
                    }
                    path[2] = "{enumeration}";
                }

                string route = string.Join("/", path);
                if (status == 404)
                {
                }
                else if (method == "GET" && route == "ocr/product")
                {
                    body = "{}";
                }
                else if (method == "PUT" && route == "api/printinspection/system/shutdown")
                {
                    running = false;
                }
                else if (method == "GET" && route == "api/printinspection/devices")
                {
                    body = devices.ToJsonString();
                }
                else if (method == "GET" && route == "api/printinspection/{enumeration}/connection")
                {
                    body = new JsonObject
                    {
                        ["connected"] = (bool)node["connected"],
                        ["communicating"] = (bool)node["connected"],
                        ["mac"] = (string)node["cameraMac"]
                    }.ToJsonString();
                }
                else if (method == "PUT" && (route == "api/printinspection/{enumeration}/connection/connect" ||
                                             route == "api/printinspection/{enumeration}/connection/disconnect"))
                {
                    node["connected"] = path[4] == "connect";
                }
                else
                {
                    status = 404;
                }

                string line = string.Format("{0:O} {1} {2} {3}", DateTime.Now, method, context.Request.Url.PathAndQuery, status);
                Console.WriteLine(line);
                if (logFile != null)
                {
                    File.AppendAllText(logFile, line + Environment.NewLine);
                }

                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }

            listener.Stop();
            Console.WriteLine("V275 stand-in shut down");
            return 0;
        }
    }
}
