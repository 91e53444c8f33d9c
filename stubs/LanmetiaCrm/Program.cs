// Stand-in for Lanmetia's REST service, which can't be had here: starter-kit limits, kits ordered
// in the previous year and starter-kit orders, for the participants of a JSON file. It listens on
// the BaseAddress setting, takes requests whose Auth-Token header is its PartnerToken setting and
// keeps the orders that it receives in memory while it runs.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace LanmetiaCrm
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string participantsFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "participants.json");
            using (var service = new StarterKitService(participantsFile))
            {
                service.Start();
                Console.Error.WriteLine("Lanmetia stand-in listening on {0} for the participants of {1}", ConfigurationManager.AppSettings["BaseAddress"], participantsFile);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    public class StarterKitService : IDisposable
    {
        private static readonly string[] KitTypes = { "DOG", "CAT", "BOTH" };
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Participant> participants;
        private Thread thread;

        public StarterKitService(string participantsFile)
        {
            participants = JsonConvert.DeserializeObject<List<Participant>>(File.ReadAllText(participantsFile)).ToDictionary(participant => participant.controlNum);
            listener.Prefixes.Add(ConfigurationManager.AppSettings["BaseAddress"]);
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            // Mono's Close leaves IsListening true; Stop clears it, so that the serving thread ends.
            listener.Stop();
            listener.Close();
            thread.Join();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                object body;
                int status;
                try
                {
                    status = Answer(context.Request, out body);
                }
                catch (Exception exception)
                {
                    status = Error(out body, 500, "request", "SERVER_ERROR", exception.Message, "read");
                }
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private int Answer(HttpListenerRequest request, out object body)
        {
            if (request.Headers["Auth-Token"] != ConfigurationManager.AppSettings["PartnerToken"])
            {
                return Error(out body, 403, "Auth-Token", "FORBIDDEN", "The Auth-Token is not valid.", "authentication");
            }
            string path = request.Url.AbsolutePath.Substring(new Uri(ConfigurationManager.AppSettings["BaseAddress"]).AbsolutePath.Length);
            string limitsUri = ConfigurationManager.AppSettings["StarterKitLimitsUri"] + "_";
            string previousYearUri = ConfigurationManager.AppSettings["StarterKitOrderedPreviousYearUri"];
            Participant participant;
            if (request.HttpMethod == "GET" && path.StartsWith(limitsUri))
            {
                string controlNum = path.Substring(limitsUri.Length);
                if (!participants.TryGetValue(controlNum, out participant))
                {
                    return UnknownParticipant(out body, controlNum, "limits");
                }
                body = new { success = true, limits = participant.allowance.Select(allowance => new { kitType = allowance.Key, quantityAvailableToOrder = Available(participant, allowance.Key) }) };
                return 200;
            }
            if (request.HttpMethod == "GET" && path.StartsWith(previousYearUri))
            {
                // {TYPE}/_{controlNum}
                string[] parts = path.Substring(previousYearUri.Length).Split(new[] { "/_" }, 2, StringSplitOptions.None);
                if (!KitTypes.Contains(parts[0]))
                {
                    return Error(out body, 400, "kitType", "INVALID_KIT_TYPE", "Unknown kit type " + parts[0] + ".", "orderedPreviousYear");
                }
                if (parts.Length < 2 || !participants.TryGetValue(parts[1], out participant))
                {
                    return UnknownParticipant(out body, parts.Last(), "orderedPreviousYear");
                }
                body = Ordered(participant, parts[0], DateTime.UtcNow.Year - 1);
                return 200;
            }
            if (request.HttpMethod == "POST" && path == ConfigurationManager.AppSettings["StarterKitsUri"])
            {
                StarterKitOrder order;
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    order = JsonConvert.DeserializeObject<StarterKitOrder>(reader.ReadToEnd());
                }
                if (order.controlNum == null || !participants.TryGetValue(order.controlNum, out participant))
                {
                    return UnknownParticipant(out body, order.controlNum, "starterKits");
                }
                var errors = new List<ErrorRecord>();
                var requested = new Dictionary<string, int>();
                foreach (Item item in order.items)
                {
                    int earlier;
                    if (!KitTypes.Contains(item.kitType))
                    {
                        errors.Add(new ErrorRecord { field = "kitType", code = "INVALID_KIT_TYPE", message = "Unknown kit type " + item.kitType + ".", step = "starterKits" });
                        continue;
                    }
                    // Items that share a kit type draw on the same allowance.
                    requested.TryGetValue(item.kitType, out earlier);
                    requested[item.kitType] = earlier + item.quantity;
                    int available = Available(participant, item.kitType);
                    if (earlier + item.quantity > available)
                    {
                        errors.Add(new ErrorRecord { field = "quantity", code = "OVER_LIMIT", message = "Only " + available + " " + item.kitType + " kits are still available.", step = "starterKits" });
                    }
                }
                if (errors.Count > 0)
                {
                    body = errors;
                    return 400;
                }
                participant.orders.Add(order);
                body = new { success = true };
                return 200;
            }
            return Error(out body, 404, "uri", "NOT_FOUND", "No route for " + request.HttpMethod + " " + path + ".", "route");
        }

        private static int Ordered(Participant participant, string kitType, int year)
        {
            return participant.orders.Where(order => order.orderDateTime.Year == year).SelectMany(order => order.items).Where(item => item.kitType == kitType).Sum(item => item.quantity);
        }

        private static int Available(Participant participant, string kitType)
        {
            int allowance;
            participant.allowance.TryGetValue(kitType, out allowance);
            return Math.Max(0, allowance - Ordered(participant, kitType, DateTime.UtcNow.Year));
        }

        private static int UnknownParticipant(out object body, string controlNum, string step)
        {
            return Error(out body, 404, "controlNum", "NOT_FOUND", "No participant " + controlNum + ".", step);
        }

        private static int Error(out object body, int status, string field, string code, string message, string step)
        {
            body = new[] { new ErrorRecord { field = field, code = code, message = message, step = step } };
            return status;
        }
    }

    public class Participant
    {
        public string controlNum { get; set; }
        public Dictionary<string, int> allowance { get; set; }
        public List<Order> orders { get; set; }
    }

    public class Order
    {
        public string orderId { get; set; }
        public DateTime orderDateTime { get; set; }
        public List<Item> items { get; set; }
    }

    public class StarterKitOrder : Order
    {
        public string controlNum { get; set; }
    }

    public class Item
    {
        public string kitType { get; set; }
        public int quantity { get; set; }
    }

    public class ErrorRecord
    {
        public string field { get; set; }
        public string code { get; set; }
        public string message { get; set; }
        public string step { get; set; }
    }
}
