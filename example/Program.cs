using Blazored.LocalStorage;
using Microsoft.Extensions.FileProviders;
using Shared.Blazor.Example.Components;

var builder = WebApplication.CreateBuilder(args);
// The example runs from its build, not a publish, so the framework's script is served from the
// build's static web assets in every environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();
// The grids keep their layouts in the browser's local storage.
builder.Services.AddBlazoredLocalStorage();

var app = builder.Build();

app.UseAntiforgery();

app.MapStaticAssets();
// Bootstrap and Font Awesome come from example/node_modules, which npm fills at build.
var modules = Path.Combine(app.Environment.ContentRootPath, "node_modules");
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(modules, "bootstrap", "dist")), RequestPath = "/lib/bootstrap" });
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(modules, "@fortawesome", "fontawesome-free")), RequestPath = "/lib/fontawesome" });
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode();

app.Run();
