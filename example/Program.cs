// Does the host's part for one call: creates the services as the host's interfaces, hands the
// operation named on the command line its data object and prints the result as indented JSON.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Lanmetia;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Newtonsoft.Json;
using Obvifen.MMS.Entities.Order;
using Obvifen.MMS.Entities.Participant;
using Obvifen.MMS.Entities.Performance;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IParticipantImpl participants = new LanmetiaParticipantService();
            IOrderImpl orders = new LanmetiaOrderService();
            // Type.GetMethod throws on a null name, so a missing first argument becomes the empty
            // string; that matches no method and ends in the usage message and exit code 2.
            string operation = args.FirstOrDefault() ?? "";
            // Names are looked up only on the two host interfaces, so only their declared
            // operations can be called, and the participant interface wins when it has the name.
            MethodInfo participantOperation = typeof(IParticipantImpl).GetMethod(operation);
            MethodInfo orderOperation = typeof(IOrderImpl).GetMethod(operation);
            if (participantOperation == null && orderOperation == null)
            {
                Console.Error.WriteLine("usage: Example.exe ParticipantEligibility <accountIdentifier> | NotifyOrderFulfillment <request.json> | <another operation of IParticipantImpl or IOrderImpl>");
                return 2;
            }

            // Each run gets a new event with fresh IDs and mode ACTIVE; for operations other than
            // the two below, MethodData stays null.
            var data = new ImplementationDataObject { iEvent = new MMSEvent { EventID = Guid.NewGuid(), TransactionID = Guid.NewGuid(), ClientName = "Example", StartDateTime = DateTime.Now, Mode = Mode.ACTIVE } };
            if (operation == "ParticipantEligibility")
            {
                // ElementAtOrDefault leaves accountIdentifier null when no second argument is
                // given.
                data.MethodData = new ParticipantIdentity { accountIdentifier = args.ElementAtOrDefault(1) };
            }
            else if (operation == "NotifyOrderFulfillment")
            {
                // Dates stay the strings that they are in the file.
                data.MethodData = JsonConvert.DeserializeObject<NotifyOrderFulfillmentSearchOptions>(File.ReadAllText(args[1]), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            }

            // The call goes through the interface method, so the service's own implementation
            // runs; an exception thrown inside it arrives wrapped in a TargetInvocationException.
            object result = participantOperation != null ? participantOperation.Invoke(participants, new object[] { data }) : orderOperation.Invoke(orders, new object[] { data });
            Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
            // The exit code is 0 whatever status the result holds; that status shows only in the
            // printed JSON.
            return 0;
        }
    }
}
