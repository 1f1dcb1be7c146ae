/*
 * Checks that every service declared by the extension's registration call resolves in the host. It
 * then checks that the general service reads from the extend database, summing one label's rows
 * across wards.
 */
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.ExtendBusiness;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLGeneral;
using GALREVAN.ProductTraceability.ExtendDb;
using GALREVAN.ProductTraceability.ExtendEntities.Model.General;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace ExtendBusiness.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public async Task Registration_ResolvesEveryService_AndGeneralReadAnswersFromExtendDatabase()
        {
            using var host = new TestHost();
            var registered = new ServiceCollection().RegisterTraceabilityExtendComponents(host.Get<IConfiguration>());
            // Each descriptor is resolved from the host's scope, so scoped registrations resolve
            // too; the fresh collection only supplies the list of types.
            Assert.True(registered.Count >= 20);
            foreach (var descriptor in registered)
            {
                Assert.NotNull(host.Services.GetService(descriptor.ServiceType));
            }

            // These rows carry no application. They share a label across wards 20001 and 20002, so
            // a super user gets one row of 3 + 4 = 7.
            host.Save<TraceabilityExtendDbConext>(
                new ETLGeneralEntity { Paramater1 = "Tổng số hợp tác xã", Values = 3, Type = "total-statistics", WardCode = "20001" },
                new ETLGeneralEntity { Paramater1 = "Tổng số hợp tác xã", Values = 4, Type = "total-statistics", WardCode = "20002" });
            var rows = await host.Get<IGeneralService>().GetAllAync("total-statistics", new RequestUser { IsSuperUser = true });

            Assert.Equal(7, Assert.Single(rows).Value);
        }
    }
}
