using Blazored.LocalStorage;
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
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode();

app.Run();
