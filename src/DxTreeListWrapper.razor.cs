/*
 * Wraps a DevExpress tree list and relays its editing, deletion, row click, selection and element
 * customization events to the parent's callbacks through private handlers. A row click can also
 * toggle that row's expanded state before the parent is notified. The tree list layout is kept in
 * browser local storage under LocalStorageKey. A layout is saved on every auto-save, but it is
 * loaded only when the "lg" query value is present. Without that value, initialization deletes the
 * stored layout. After the first render, column widths can be auto-fitted once data has loaded.
 */
using Blazored.LocalStorage;

using DevExpress.Blazor;

using Microsoft.AspNetCore.Components;

namespace SOLNOZO.Shared.Blazor.Components;

public partial class DxTreeListWrapper: ComponentBase {

    #region Parameters

    [Parameter]
    public bool LoadingPanelVisible { get; set; } = false;
    [Parameter]
    public bool ShowAllRows { get; set; } = false;
    [Parameter]
    public RenderFragment Columns { get; set; }
    [Parameter]
    public Object Data { get; set; }
    [Parameter]
    public bool ShowSearchBox { get; set; } = false;
    [Parameter]
    public TreeListSelectionMode SelectionMode { get; set; } = TreeListSelectionMode.Multiple;
    [Parameter]
    public bool AutoExpandAllNodes { get; set; } = false;
    [Parameter]
    public Action<TreeListCustomizeElementEventArgs> OnCustomizeTreeListElement { get; set; } = null;
    [Parameter]
    public TreeListColumnResizeMode ColumnResizeMode { get; set; } = TreeListColumnResizeMode.NextColumn;
    [Parameter]
    public bool VisiblePageSizeSelector { get; set; } = true;
    [Parameter]
    public string CssClass { get; set; } = "";
    [Parameter]
    public bool ToggleDetailOnRowClick { get; set; } = true;
    [Parameter]
    public int PageSize { get; set; } = 10;
    [Parameter]
    public bool TextWrapEnabled { get; set; } = false;

    #region TreeListPersistentLayout
    [Parameter]
    public string LocalStorageKey { get; set; }
    /// <summary>
    /// Filled from the "lg" query string. Any non-empty value turns on layout loading. An empty or
    /// missing value makes OnInitializedAsync erase the stored layout.
    /// </summary>
    [SupplyParameterFromQuery(Name = "lg")]
    public string LoadTreeListLayout { get; set; }


    [Parameter]
    public string KeyFieldName { get; set; }

    [Parameter]
    public string ParentKeyFieldName { get; set; }
    #endregion

    [Parameter]
    public bool AutoFitColumnsWidth { get; set; } = false;
    /// <summary>
    /// Raised with the tree list as sender right after auto-loading assigns the stored layout. It
    /// is raised even when the stored layout came back null.
    /// </summary>
    [Parameter]
    public EventHandler OnLayoutLoadeded { get; set; } = null;

    #endregion


    #region Fields
    /// <summary>
    /// Component reference that stays null until the tree list has rendered.
    /// </summary>
    public DxTreeList TreeList { get; set; }

    #endregion

    #region AfterRender

    protected async override Task OnAfterRenderAsync(bool firstRender) {

        // Runs only on the first render. It waits for data so the fit measures real cell content,
        // and it is skipped when no rows are visible.
        if (AutoFitColumnsWidth && firstRender) {
            if (TreeList != null) {
                await TreeList.WaitForDataLoadAsync();
                if (TreeList.GetVisibleRowCount() > 0) {
                    TreeList.AutoFitColumnWidths();
                }
            }
        }
        await base.OnAfterRenderAsync(firstRender);
    }
    #endregion

    #region TreeList events

    #region EditStart
    [Parameter]
    public EventCallback<TreeListEditStartEventArgs> EditStart { get; set; }
    private async Task OnEditStart(TreeListEditStartEventArgs e) {
        await EditStart.InvokeAsync(e);

    }

    #endregion


    #region Model Saving
    [Parameter]
    public EventCallback<TreeListEditModelSavingEventArgs> EditModelSaving { get; set; }
    private async Task OnModelSaving(TreeListEditModelSavingEventArgs e) {
        await EditModelSaving.InvokeAsync(e);

    }
    #endregion

    #region DataItemDeleting
    [Parameter]
    public EventCallback<TreeListDataItemDeletingEventArgs> DataItemDeleting { get; set; }
    private async Task OnDataItemDeleting(TreeListDataItemDeletingEventArgs e) {
        await DataItemDeleting.InvokeAsync(e);

    }
    #endregion

    #region RowClick
    [Parameter]
    public EventCallback<TreeListRowClickEventArgs> RowClick { get; set; }
    private async Task OnRowClick(TreeListRowClickEventArgs e) {
        // The toggle runs before the parent callback, so the parent already sees the new expanded
        // state.
        if (ToggleDetailOnRowClick) {
            await ToggleDetailRow(e.VisibleIndex);
        }
        await RowClick.InvokeAsync(e);
    }
    #endregion

    #region CustomizeElement
    /// <summary>
    /// Synchronous relay, because the parameter is a plain Action. A null delegate is skipped.
    /// </summary>
    private void OnCustomizeTreeListElementInternal(TreeListCustomizeElementEventArgs e) {
        OnCustomizeTreeListElement?.Invoke(e);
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
    public async Task ToggleDetailRow(int visibleIndex) {

        // Exceptions from a bad index or a null TreeList are swallowed, and a re-render is still
        // requested afterwards.
        try {
            if (TreeList.IsRowExpanded(visibleIndex)) {
                TreeList.CollapseRow(visibleIndex);
            }
            else {
                TreeList.ExpandRow(visibleIndex);
            }
        }
        catch {
            // ignored
        }

        // InvokeAsync runs StateHasChanged on the renderer's context, which matters when this is
        // called from outside a UI event.
        await InvokeAsync(StateHasChanged);
    }
    #endregion


    #region TreeListPersistentLayout

    [Inject]
    ILocalStorageService LocalStorage { get; set; }
    /// <summary>
    /// When "lg" is absent, any layout saved under the key is removed, so the grid starts from its
    /// default layout. The next auto-save writes a fresh one.
    /// </summary>
    protected override async Task OnInitializedAsync() {
        if (string.IsNullOrEmpty(LoadTreeListLayout)) {
            await RemoveLayoutFromLocalStorageAsync();
        }

        await base.OnInitializedAsync();
    }

    async Task TreeList_LayoutAutoLoading(TreeListPersistentLayoutEventArgs e) {
        // Needs both a key and the "lg" flag. Otherwise e.Layout is left untouched and no
        // notification is raised.
        if (!string.IsNullOrEmpty(LocalStorageKey) && !string.IsNullOrEmpty(LoadTreeListLayout)) {
            e.Layout = await LoadLayoutFromLocalStorageAsync();
            OnLayoutLoadeded?.Invoke(e.TreeList, new EventArgs());
        }

    }
    /// <summary>
    /// Saves on every auto-save whenever a key is set, whether or not "lg" was given.
    /// </summary>
    async Task TreeList_LayoutAutoSaving(TreeListPersistentLayoutEventArgs e) {
        if (!string.IsNullOrEmpty(LocalStorageKey)) {
            await SaveLayoutToLocalStorageAsync(e.Layout);
        }
    }

    /// <summary>
    /// Returns null when there is no key or when reading or deserializing the stored item throws.
    /// </summary>
    async Task<TreeListPersistentLayout> LoadLayoutFromLocalStorageAsync() {
        if (string.IsNullOrEmpty(LocalStorageKey))
            return null;

        try {
            return await LocalStorage.GetItemAsync<TreeListPersistentLayout>(LocalStorageKey);
        }
        catch {
            return null;
        }
    }

    /// <summary>
    /// Storage write failures are ignored, so a lost save only means the layout is not restored
    /// later.
    /// </summary>
    async Task SaveLayoutToLocalStorageAsync(TreeListPersistentLayout layout) {

        if (!string.IsNullOrEmpty(LocalStorageKey)) {
            try {
                await LocalStorage.SetItemAsync(LocalStorageKey, layout);
            }
            catch {
                //ignored
            }
        }
    }

    /// <summary>
    /// Removal failures are ignored, so initialization continues even when storage is unavailable.
    /// </summary>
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
