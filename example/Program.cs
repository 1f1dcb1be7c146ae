// The host's part: configuration, the stand-ins' registration, the library's registration and the
// schemas; then one call. Run from this folder after stubs/start-postgres.sh (see README.md).
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.Business.Constants.ApplicationRoot;
using GALREVAN.ProductTraceability.ExtendBusiness;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLGeneral;
using GALREVAN.ProductTraceability.ExtendDb;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using StandIns;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    WebRootPath = Path.Combine(AppContext.BaseDirectory, "wwwroot")
});
builder.Services.AddStandIns(builder.Configuration);
builder.Services.RegisterTraceabilityExtendComponents(builder.Configuration);

using var app = builder.Build();
using var scope = app.Services.CreateScope();
var services = scope.ServiceProvider;
// EnsureCreated builds the schema from this context's model only if the database has no tables
// yet. It applies no migrations and leaves existing tables as they are.
services.GetRequiredService<TraceabilityExtendDbConext>().Database.EnsureCreated();
services.EnsureStandInDatabases();

// The refresh gets the Ids of the applications that the repository lists under the configured
// root. It is awaited before the statistics are read.
var root = services.GetRequiredService<ApplicationRoot>().ApplicationIdRoot;
var applications = await services.GetRequiredService<IGeneralRepository>().ListAllApplicationAsync(root);
var generalService = services.GetRequiredService<IGeneralService>();
await generalService.RefreshAsync(applications.Select(x => x.Id).ToList());

// The caller is a super user whose ListRoles and ListApps keep their default empty lists.
foreach (var row in await generalService.GetAllAync("total-statistics", new RequestUser { IsSuperUser = true }))
{
    Console.WriteLine($"{row.Label} ({row.Type}): {row.Value}");
}
