/*
 * Holds the parameters, event forwarding and layout persistence of a wrapper around a DevExpress
 * DxGrid kept in Grid. Private handlers receive grid events and forward them to the host's
 * callbacks; a row click first toggles the row's detail. Layouts are stored in browser local
 * storage under LocalStorageKey. The auto-saving handler always writes the layout, but the
 * auto-loading handler supplies it only when the page's lg query value is present. Without lg, the
 * stored layout is deleted during initialisation. Storage errors are swallowed, so the grid keeps
 * working without a persisted layout.
 */
using Blazored.LocalStorage;

using DevExpress.Blazor;

using Microsoft.AspNetCore.Components;

using SOLNOZO.Shared.Blazor.Interfaces;

namespace SOLNOZO.Shared.Blazor.Components;

public partial class DxGridWrapper: ComponentBase {

    #region Parameters

    [Parameter]
    public bool LoadingPanelVisible { get; set; } = false;
    [Parameter]
    public bool ShowAllRows { get; set; } = false;
    [Parameter]
    public RenderFragment Columns { get; set; }
    [Parameter]
    public Object Data { get; set; }
    /// <summary>
    /// Becomes the grid's id attribute.
    /// </summary>
    [Parameter]
    public string Name { get; set; }
    [Parameter]
    public bool ShowSearchBox { get; set; } = false;
    [Parameter]
    public GridSelectionMode SelectionMode { get; set; } = GridSelectionMode.None;
    [Parameter]
    public Action<GridCustomizeElementEventArgs> OnCustomizeGridElement { get; set; } = null;
    [Parameter]
    public Action<GridCustomizeEditModelEventArgs> OnCustomizeEditModel { get; set; } = null;
    [Parameter]
    public GridColumnResizeMode ColumnResizeMode { get; set; } = GridColumnResizeMode.NextColumn;
    [Parameter]
    public bool VisiblePageSizeSelector { get; set; } = true;
    /// <summary>
    /// The page sizes offered by the selector. The default PageSize of 10 matches the first entry.
    /// </summary>
    [Parameter]
    public IReadOnlyList<int> PageSizeSelectorItems { get; set; } = [10, 20, 50, 100];
    [Parameter]
    public bool PageSizeSelectorAllRowsItemVisible { get; set; } = false;
    [Parameter]
    public string CssClass { get; set; } = "";
    [Parameter]
    public bool ToggleDetailOnRowClick { get; set; } = true;
    [Parameter]
    public int PageSize { get; set; } = 10;
    [Parameter]
    public string KeyFieldName { get; set; }
    [Parameter]
    public IEnumerable<string> KeyFieldNames { get; set; }

    #region Editing
    /// <summary>
    /// Adds a command column with edit and delete buttons before the columns.
    /// </summary>
    [Parameter]
    public bool AllowEdit { get; set; } = false;
    [Parameter]
    public RenderFragment<GridEditFormTemplateContext> EditFormTemplate { get; set; }
    [Parameter]
    public RenderFragment CustomValidators { get; set; }
    #endregion

    #region DetailRow
    [Parameter]
    public RenderFragment<GridDetailRowTemplateContext> DetailRowTemplate { get; set; }
    [Parameter]
    public GridDetailExpandButtonDisplayMode DetailExpandButtonDisplayMode { get; set; } = GridDetailExpandButtonDisplayMode.Always;
    /// <summary>
    /// When false, the expand buttons are hidden whatever DetailExpandButtonDisplayMode says.
    /// </summary>
    [Parameter]
    public bool AddDetailRowExpandButton { get; set; } = true;
    #endregion

    #region GridPersistentLayout
    [Parameter]
    public string LocalStorageKey { get; set; }
    /// <summary>
    /// Bound from the page's query string, not from the parent. Any non-empty lg value turns on
    /// restoring the stored layout; an absent or empty value clears the stored layout during
    /// initialisation.
    /// </summary>
    [SupplyParameterFromQuery(Name = "lg")]
    public string LoadGridLayout { get; set; }
    #endregion

    [Parameter]
    public bool AutoFitColumnsWidth { get; set; } = false;
    /// <summary>
    /// Raised with the grid as sender right after a stored layout is handed to the grid. It is
    /// raised even when storage held nothing and the layout handed over is null.
    /// </summary>
    [Parameter]
    public EventHandler OnLayoutLoadeded { get; set; } = null;
    [Parameter]
    public ISharedBlazorSettingsService SettingsService { get; set; }

    #endregion


    #region Fields
    /// <summary>
    /// The grid instance the wrapper drives. OnAfterRenderAsync allows it to be null.
    /// </summary>
    public DxGrid Grid { get; set; }

    #endregion

    #region AfterRender

    protected async override Task OnAfterRenderAsync(bool firstRender) {

        // Fitting runs only on the first render, so later re-renders don't override widths the
        // user has changed since.
        if (AutoFitColumnsWidth && firstRender) {
            if (Grid != null) {
                // Waits for data first, so the widths are fitted to real content rather than an
                // empty grid.
                await Grid.WaitForDataLoadAsync();
                // When there are no rows, fitting is skipped and the configured widths stay.
                if (Grid.GetVisibleRowCount() > 0) {
                    Grid.AutoFitColumnWidths();
                }
            }
        }
        await base.OnAfterRenderAsync(firstRender);
    }
    #endregion

    #region Grid events

    #region EditStart
    [Parameter]
    public EventCallback<GridEditStartEventArgs> EditStart { get; set; }
    /// <summary>
    /// Invoking an EventCallback the host never set completes without effect, so handlers like this
    /// one can forward unconditionally.
    /// </summary>
    private async Task OnEditStart(GridEditStartEventArgs e) {
        await EditStart.InvokeAsync(e);

    }

    #endregion

    #region CustomizeEditModel
    /// <summary>
    /// The Action parameters default to null, hence the null-conditional invoke.
    /// </summary>
    private void OnCustomizeEditModelInternal(GridCustomizeEditModelEventArgs e) {
        OnCustomizeEditModel?.Invoke(e);
    }
    #endregion

    #region Model Saving
    [Parameter]
    public EventCallback<GridEditModelSavingEventArgs> EditModelSaving { get; set; }
    private async Task OnModelSaving(GridEditModelSavingEventArgs e) {
        await EditModelSaving.InvokeAsync(e);

    }
    #endregion

    #region DataItemDeleting
    [Parameter]
    public EventCallback<GridDataItemDeletingEventArgs> DataItemDeleting { get; set; }
    private async Task OnDataItemDeleting(GridDataItemDeletingEventArgs e) {
        await DataItemDeleting.InvokeAsync(e);

    }
    #endregion

    #region RowClick
    [Parameter]
    public EventCallback<GridRowClickEventArgs> RowClick { get; set; }
    /// <summary>
    /// The detail row is toggled before the host's RowClick runs, so the handler sees the new
    /// expanded state.
    /// </summary>
    private async Task OnRowClick(GridRowClickEventArgs e) {
        if (ToggleDetailOnRowClick) {
            await ToggleDetailRow(e.VisibleIndex);
        }
        await RowClick.InvokeAsync(e);
    }
    #endregion

    #region CustomizeElement
    private void OnCustomizeGridElementInternal(GridCustomizeElementEventArgs e) {
        OnCustomizeGridElement?.Invoke(e);
    }
    #endregion

    #region SelectedDataItem
    [Parameter]
    public EventCallback<Object> SelectedDataItemChanged { get; set; }
    private async Task OnSelectedDataItemChanged(Object e) {
        await SelectedDataItemChanged.InvokeAsync(e);
    }
    #endregion

    #region SelectedDataItems
    [Parameter]
    public EventCallback<IReadOnlyList<Object>> SelectedDataItemsChanged { get; set; }
    private async Task OnSelectedDataItemsChanged(IReadOnlyList<Object> e) {
        await SelectedDataItemsChanged.InvokeAsync(e);
    }
    #endregion

    #endregion

    #region Public Methods
    /// <summary>
    /// Expands a collapsed detail row and collapses an expanded one. Any exception from the grid is
    /// swallowed, and a re-render is still requested afterwards.
    /// </summary>
    public async Task ToggleDetailRow(int visibleIndex) {

        try {
            if (Grid.IsDetailRowExpanded(visibleIndex)) {
                Grid.CollapseDetailRow(visibleIndex);
            }
            else {
                Grid.ExpandDetailRow(visibleIndex);
            }
        }
        catch {
            // ignored
        }

        // InvokeAsync runs the re-render on the renderer's context, so this method can also be
        // called from outside it.
        await InvokeAsync(StateHasChanged);
    }
    #endregion


    #region GridPersistentLayout

    [Inject]
    ILocalStorageService LocalStorage { get; set; }
    protected override async Task OnInitializedAsync() {
        // Runs before the first render, so the stored layout is gone before the grid could load
        // it. Layouts saved later in this visit are the ones a future visit with lg restores.
        if (string.IsNullOrEmpty(LoadGridLayout)) {
            await RemoveLayoutFromLocalStorageAsync();
        }

        await base.OnInitializedAsync();
    }

    async Task Grid_LayoutAutoLoading(GridPersistentLayoutEventArgs e) {
        // Both a key and the lg query value are needed. Otherwise e.Layout is left unset and the
        // grid keeps its own layout.
        if (!string.IsNullOrEmpty(LocalStorageKey) && !string.IsNullOrEmpty(LoadGridLayout)) {
            e.Layout = await LoadLayoutFromLocalStorageAsync();
            OnLayoutLoadeded?.Invoke(e.Grid, new EventArgs());
        }

    }
    /// <summary>
    /// Saving happens whether or not lg is present, so storage always holds the layout of the
    /// current visit.
    /// </summary>
    async Task Grid_LayoutAutoSaving(GridPersistentLayoutEventArgs e) {
        if (!string.IsNullOrEmpty(LocalStorageKey)) {
            await SaveLayoutToLocalStorageAsync(e.Layout);
        }
    }

    async Task<GridPersistentLayout> LoadLayoutFromLocalStorageAsync() {
        if (string.IsNullOrEmpty(LocalStorageKey))
            return null;

        // Any storage or deserialisation error yields null, which means "no layout" to the caller.
        try {
            return await LocalStorage.GetItemAsync<GridPersistentLayout>(LocalStorageKey);
        }
        catch {
            return null;
        }
    }

    async Task SaveLayoutToLocalStorageAsync(GridPersistentLayout layout) {

        // The helpers repeat the key check so each can be called on its own.
        if (!string.IsNullOrEmpty(LocalStorageKey)) {
            try {
                await LocalStorage.SetItemAsync(LocalStorageKey, layout);
            }
            catch {
                //ignored
            }
        }
    }

    async Task RemoveLayoutFromLocalStorageAsync() {
        if (!string.IsNullOrEmpty(LocalStorageKey)) {
            try {
                await LocalStorage.RemoveItemAsync(LocalStorageKey);
            }
            catch {
                // ignore
            }
        }
    }
    #endregion

}
