using System.ComponentModel.DataAnnotations;
using Blazored.LocalStorage;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using SOLNOZO.Shared.Blazor.Attributes;
using SOLNOZO.Shared.Blazor.Enums;

namespace Shared.Blazor.Tests;

public enum Status
{
    [Display(Name = "Is active")]
    Active,
    Inactive
}

public class Person
{
    public int Id { get; set; }
    public int? ParentId { get; set; }
    [Required]
    public string Name { get; set; }
    public int Age { get; set; }
    public DateTime Born { get; set; }
    public TimeSpan Shift { get; set; }
    public Guid Code { get; set; }
    public byte Level { get; set; }
    public bool Member { get; set; }
    public Status Status { get; set; }
    [GridColumnFilter(FilterType.CheckBoxList)]
    public string City { get; set; }
}

/// <summary>
/// Renders the library's components as an app does: local storage through JS interop that answers
/// every call, and three people of whom Ann is the root of Bob, and Bob of Cid.
/// </summary>
public abstract class LibraryTest : BunitContext
{
    protected LibraryTest()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddBlazoredLocalStorage();
    }

    protected static List<Person> People() =>
    [
        new() { Id = 1, Name = "Ann", Age = 30, Born = new(1994, 5, 1), Shift = TimeSpan.FromHours(8), Member = true, Status = Status.Active, City = "Oslo" },
        new() { Id = 2, ParentId = 1, Name = "Bob", Age = 40, Born = new(1984, 3, 2), Shift = TimeSpan.FromHours(9), Status = Status.Inactive, City = "Bergen" },
        new() { Id = 3, ParentId = 2, Name = "Cid", Age = 50, Born = new(1974, 1, 3), Shift = TimeSpan.FromHours(10), Member = true, Status = Status.Active, City = "Oslo" },
    ];

    /// <summary>The first filled cell without buttons of each data row: the name in the tests' grids.</summary>
    protected static string[] Names<T>(IRenderedComponent<T> cut) where T : Microsoft.AspNetCore.Components.IComponent
        => cut.FindAll("tbody tr:not(.dxbl-grid-detail-row)")
            .Select(r => r.QuerySelectorAll("td").Where(c => c.QuerySelector("button") == null).Select(c => c.TextContent.Trim()).First(t => t.Length > 0)).ToArray();
}
