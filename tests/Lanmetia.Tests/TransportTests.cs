/*
 * Checks that eligibility and fulfilment calls turn transport failures into status codes: with
 * nothing listening they answer the subsystem-exception code, and behind a partner that answers
 * 3000 ms late they answer the timeout code.
 */
using System;
using MarsFramework;
using Xunit;

namespace Lanmetia.Tests
{
    public class TransportTests
    {
        [Fact]
        public void UnreachableLanmetiaAnswersSubsystemException()
        {
            Assert.Equal(Host.Code(ErrorFields.SUBSYTEM_EXCEPTION), EligibilityTests.Eligibility("100234").status.StatusCode);
            Assert.Equal(Host.Code(ErrorFields.SUBSYTEM_EXCEPTION), FulfilmentTests.Notify("100234", "2026-03-05", new[] { Tuple.Create("DOG", (int?)1) }).status.StatusCode);
        }

        [Fact]
        public void LanmetiaSlowerThanTheTimeOutAnswersTimeout()
        {
            // Disposing the partner stops its listener and thread, so later tests again find
            // nothing listening at BaseAddress.
            using (new ScriptedPartner(200, "0", delayMilliseconds: 3000))
            {
                Assert.Equal(Host.Code(ErrorFields.TIMEOUT), EligibilityTests.Eligibility("100234").status.StatusCode);
                Assert.Equal(Host.Code(ErrorFields.TIMEOUT), FulfilmentTests.Notify("100234", "2026-03-05", new[] { Tuple.Create("DOG", (int?)1) }).status.StatusCode);
            }
        }
    }
}
