using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using LanmetiaCrm;
using MarsFramework.Entities;
using Newtonsoft.Json;
using Obvifen.MMS.Entities.Performance;
using Xunit;

// Every partner listens on the one BaseAddress, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lanmetia.Tests
{
    /// <summary>
    /// What the host does for each call: the data object with a new event, and the status codes.
    /// </summary>
    internal static class Host
    {
        internal static ImplementationDataObject Data(object methodData)
        {
            return new ImplementationDataObject { MethodData = methodData, iEvent = new MMSEvent { EventID = Guid.NewGuid(), TransactionID = Guid.NewGuid(), ClientName = "tests" } };
        }

        internal static int Code(string errorField)
        {
            return int.Parse(errorField.Split('|')[0]);
        }
    }

    internal static class Partners
    {
        /// <summary>
        /// The Lanmetia stand-in for participant 100234: allowance DOG 3, CAT 2, BOTH 1; last year
        /// 2 DOG and 1 BOTH kits, this year 1 CAT kit.
        /// </summary>
        internal static StarterKitService StandIn()
        {
            int year = DateTime.UtcNow.Year;
            string file = Path.GetTempFileName();
            File.WriteAllText(file, JsonConvert.SerializeObject(new[]
            {
                new Participant
                {
                    controlNum = "100234",
                    allowance = new Dictionary<string, int> { { "DOG", 3 }, { "CAT", 2 }, { "BOTH", 1 } },
                    orders = new List<Order>
                    {
                        new Order { orderId = "MO-1", orderDateTime = new DateTime(year - 1, 6, 14, 0, 0, 0, DateTimeKind.Utc), items = new List<Item> { new Item { kitType = "DOG", quantity = 2 }, new Item { kitType = "BOTH", quantity = 1 } } },
                        new Order { orderId = "MO-2", orderDateTime = new DateTime(year, 1, 3, 0, 0, 0, DateTimeKind.Utc), items = new List<Item> { new Item { kitType = "CAT", quantity = 1 } } },
                    },
                },
            }));
            var service = new StarterKitService(file);
            service.Start();
            return service;
        }
    }

    /// <summary>
    /// A partner of the test's own: records each request body and answers every request with one
    /// status and body, after a delay.
    /// </summary>
    internal sealed class ScriptedPartner : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ManualResetEvent closed = new ManualResetEvent(false);
        private readonly Thread thread;
        public readonly List<string> Requests = new List<string>();

        public ScriptedPartner(int status, string body, int delayMilliseconds = 0)
        {
            listener.Prefixes.Add(ConfigurationManager.AppSettings["BaseAddress"]);
            listener.Start();
            thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                        {
                            lock (Requests) Requests.Add(reader.ReadToEnd());
                        }
                        closed.WaitOne(delayMilliseconds);
                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.StatusCode = status;
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        // The listener was closed, or the client gave up before the answer.
                    }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Ends the thread too (Mono's Close alone leaves IsListening true): Mono fails to unload the
        /// tests' domain while it still runs.
        /// </summary>
        public void Dispose()
        {
            closed.Set();
            listener.Stop();
            listener.Close();
            thread.Join();
        }
    }
}
