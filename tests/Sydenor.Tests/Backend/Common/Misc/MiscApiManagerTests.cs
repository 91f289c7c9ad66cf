/*
 * Checks that MiscApiManager gets the support contact and the GeoIP country from the fake servers
 * and keeps the contact for the next start. It also checks that GeoIP gives null when the gateway
 * cannot be reached.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.Common.Misc.CustomerCare;
using Xunit;

namespace Sydenor.Tests.Backend.Common.Misc
{
    [Collection(ServerCollection.Name)]
    public class MiscApiManagerTests
    {
        private readonly ServerFixture server;

        public MiscApiManagerTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        [Fact]
        public async Task SupportContactAndGeoIpCountryComeFromTheServersAndTheContactIsKeptForTheNextRun()
        {
            var misc = TestBackend.Start().GetInstance<MiscApiManager>();

            CustomerCareContactData contact = await misc.GetCustomerCareContactAsync();
            Assert.Equal(new[] { "+420 600 000 002" }, contact.Phone);
            Assert.Equal(DayOfWeek.Friday, contact.DayTo);
            Assert.Equal("CZ", (await misc.GetGeoIpData(CancellationToken.None)).CountryCode);

            // The kept contact is read without a request: a fresh container's manager returns what
            // the first one stored and reports it as not expired.
            bool expired;
            CustomerCareContactData kept = TestBackend.Start().GetInstance<MiscApiManager>().GetCustomerCareContact(out expired);
            Assert.Equal(new[] { "+420 600 000 001" }, kept.WhatsApp);
            Assert.False(expired);
        }

        [Fact]
        public async Task GeoIpIsNullWhenTheGatewayDoesNotAnswer()
        {
            // With nothing listening on the gateway port, GetGeoIpData returns null instead of
            // throwing.
            server.UseServerIni("ApiGatewayUrl = http://127.0.0.1:" + LocalEndpoint.FreePort() + "/");

            Assert.Null(await TestBackend.Start().GetInstance<MiscApiManager>().GetGeoIpData(CancellationToken.None));
        }
    }
}
