using Blazored.LocalStorage;
using Shared.Blazor.Example.Components;

var builder = WebApplication.CreateBuilder(args);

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
