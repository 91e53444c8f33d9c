using System;
using System.Linq;
using Lanmetia;
using MarsFramework;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Performance;
using Xunit;

namespace Lanmetia.Tests
{
    public class OperationTests
    {
        internal static ImplementationDataObject Data(object methodData)
        {
            return new ImplementationDataObject { MethodData = methodData, iEvent = new MMSEvent { EventID = Guid.NewGuid(), TransactionID = Guid.NewGuid(), ClientName = "tests" } };
        }

        internal static int Code(string errorField)
        {
            return int.Parse(errorField.Split('|')[0]);
        }

        [Fact]
        public void OperationsLanmetiaDoesNotOfferAnswerNotImplemented()
        {
            IOrderImpl orders = new LanmetiaOrderService();
            IParticipantImpl participants = new LanmetiaParticipantService();

            Assert.Equal(Code(ErrorFields.NOT_IMPLEMENTED), orders.CancelOrders(Data(null)).status.StatusCode);
            Assert.Equal(Code(ErrorFields.NOT_IMPLEMENTED), participants.ParticipantToken(Data(null)).status.StatusCode);
        }

        [Fact]
        public void FailureInsideAnOperationAnswersProcessFailureWithItsDetailFilledIn()
        {
            IOrderImpl orders = new LanmetiaOrderService();
            IParticipantImpl participants = new LanmetiaParticipantService();

            foreach (ServiceStatus status in new[] { orders.GetOrderStatus(null).status, participants.ParticipantEligibility(null).status })
            {
                Assert.Equal(Code(ErrorFields.PROCESS_FAILURE), status.StatusCode);
                string detail = status.DetailedMessage.Single();
                Assert.Contains("Lanmetia", detail);
                Assert.DoesNotContain("{", detail);
                Assert.DoesNotContain("}", detail);
            }
        }
    }
}
