/*
 * Composes a page section around a DevExpress tree list. It has an optional heading, then a row
 * with a filter panel on the left and a toolbar on the right, then a card that hosts the
 * DxTreeListWrapper, which receives most parameters unchanged. The filter panel and most toolbar
 * controls need the wrapper's TreeList, which exists only after the wrapper has rendered and its
 * reference has been captured. So they are held back until OnAfterRender sets _gridInitialized and
 * forces a second render. After that, layout loading in the wrapper calls OnTreeListLayoutLoaded,
 * which asks the captured filter panel to initialise and re-renders if it reports a change.
 */
using DevExpress.Blazor;
using DevExpress.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using SOLNOZO.Shared.Blazor.Helpers;
using SOLNOZO.Shared.Blazor.Resources;

namespace SOLNOZO.Shared.Blazor.Components
{
    public class AceDxTreeListPanel : ComponentBase
    {
        [Parameter] public required Type ItemType { get; set; }
        [Parameter] public required object Data { get; set; }
        [Parameter] public RenderFragment Columns { get; set; }
        [Parameter] public string LocalStorageKey { get; set; }
        [Parameter] public bool AutoFitColumnsWidth { get; set; } = true;
        [Parameter] public TreeListColumnResizeMode ColumnResizeMode { get; set; } = TreeListColumnResizeMode.NextColumn;
        [Parameter] public bool ShowAllRows { get; set; }
        [Parameter] public bool VisiblePageSizeSelector { get; set; } = true;
        [Parameter] public bool VisibleExportButton { get; set; } = true;
        [Parameter] public bool VisibleAddFilterButton { get; set; } = true;
        [Parameter] public bool VisibleChooseColumns { get; set; } = true;
        [Parameter] public bool ToggleDetailOnRowClick { get; set; } = true;
        [Parameter] public EventCallback<TreeListRowClickEventArgs> RowClick { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> CreateNewRow { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public string KeyFieldName { get; set; }
        [Parameter] public string ParentKeyFieldName { get; set; }
        [Parameter] public string Header { get; set; }
        [Parameter] public bool VisibleCreateButton { get; set; }
        [Parameter] public bool VisibleRefreshButton { get; set; }
        [Parameter] public RenderFragment Buttons { get; set; }
        [Parameter] public string CreateButtonRoles { get; set; }
        [Parameter] public Action<TreeListCustomizeElementEventArgs> OnCustomizeTreeListElement { get; set; }
        [Parameter] public bool ShowSearchBox { get; set; }
        /// <summary>
        /// Set by the component reference capture once the tree list wrapper renders and null until
        /// then, so every use here checks it first.
        /// </summary>
        public DxTreeListWrapper TreeListWrapper { get; private set; }
        [Parameter] public EventCallback<object> SelectedDataItemChanged { get; set; }
        [Parameter] public EventCallback<IReadOnlyList<object>> SelectedDataItemsChanged { get; set; }
        [Parameter] public TreeListSelectionMode SelectionMode { get; set; } = TreeListSelectionMode.Single;
        [Parameter] public bool TextWrapEnabled { get; set; } = false;
        [Parameter] public bool AutoExpandAllNodes { get; set; } = false;
        /// <summary>
        /// Captured reference to the filter panel. It stays null while the panel is not rendered:
        /// before the second render, or at any time when VisibleAddFilterButton is false.
        /// </summary>
        private TreeFilterPanelComponent filter;
        /// <summary>
        /// False during the first render, when TreeListWrapper has not been captured yet. It is set
        /// once in OnAfterRender and never reset.
        /// </summary>
        private bool _gridInitialized = false;

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match the same positions across
        /// renders. AddCreateButton reuses 17 to 23 in whichever builder it is handed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!string.IsNullOrEmpty(Header))
            {
                builder.OpenElement(0, "h1");
                builder.AddContent(1, Header);
                builder.CloseElement();
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col");
            // Needs the wrapper's TreeList, so the panel appears only from the second render on.
            // With VisibleAddFilterButton false the filter field stays null and
            // OnTreeListLayoutLoaded does nothing.
            if (_gridInitialized && VisibleAddFilterButton && TreeListWrapper != null)
            {
                builder.OpenComponent<TreeFilterPanelComponent>(6);
                builder.AddAttribute(7, "ItemType", ItemType);
                builder.AddAttribute(8, "Visible", true);
                builder.AddAttribute(9, "TreeList", TreeListWrapper.TreeList);
                builder.AddComponentReferenceCapture(10, value => filter = (TreeFilterPanelComponent)value);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-auto");
            builder.OpenComponent<DxFormLayout>(13);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(layout =>
            {
                layout.OpenComponent<DxFormLayoutItem>(15);
                // The layout item's content fragment receives a context object that is not used
                // here.
                layout.AddAttribute(16, "ChildContent", (RenderFragment<object>)(context => toolbar =>
                {
                    // A local function, so the same button markup can be emitted either straight
                    // into the toolbar or inside the AuthorizeView's Authorized fragment.
                    void AddCreateButton(RenderTreeBuilder target)
                    {
                        target.OpenComponent<DxButton>(17);
                        target.AddAttribute(18, "data-testid", "create-new-button");
                        target.AddAttribute(19, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewRow));
                        target.AddAttribute(20, "RenderStyle", ButtonRenderStyle.Primary);
                        target.AddAttribute(21, "SizeMode", SizeMode.Large);
                        target.AddAttribute(22, "Text", Resource.Create);
                        target.AddAttribute(23, "IconCssClass", "fas fa-add");
                        target.CloseComponent();
                    }

                    toolbar.OpenElement(24, "div");
                    toolbar.AddAttribute(25, "style", "margin-left: auto; display: flex; gap: 5px;");

                    // Unlike the other toolbar checks, this one also requires TreeList itself to
                    // be non-null, the same guard that TreeListReload applies.
                    if (_gridInitialized && VisibleRefreshButton && TreeListWrapper?.TreeList != null)
                    {
                        toolbar.OpenComponent<DxButton>(26);
                        toolbar.AddAttribute(27, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, TreeListReload));
                        toolbar.AddAttribute(28, "IconCssClass", "fa-solid fa-rotate");
                        toolbar.AddAttribute(29, "RenderStyle", ButtonRenderStyle.Dark);
                        toolbar.AddAttribute(30, "SizeMode", SizeMode.Large);
                        toolbar.AddAttribute(31, "RenderStyleMode", ButtonRenderStyleMode.Outline);
                        toolbar.CloseComponent();
                    }

                    if (_gridInitialized && VisibleChooseColumns && TreeListWrapper != null)
                    {
                        toolbar.OpenComponent<DxEditColumnsWrapper>(32);
                        toolbar.AddAttribute(33, "Grid", TreeListWrapper.TreeList);
                        toolbar.AddAttribute(34, "AutoFitColumnsWidth", AutoFitColumnsWidth);
                        toolbar.CloseComponent();
                    }

                    if (_gridInitialized && VisibleExportButton && TreeListWrapper != null)
                    {
                        toolbar.OpenComponent<DxExportWrapper>(35);
                        toolbar.AddAttribute(36, "Grid", TreeListWrapper.TreeList);
                        toolbar.AddAttribute(37, "Data", Data);
                        toolbar.CloseComponent();
                    }

                    // Caller-supplied buttons go after the export control and before the create
                    // button.
                    if (Buttons != null)
                        toolbar.AddContent(38, Buttons);

                    if (VisibleCreateButton)
                    {
                        // With no roles given, the button is shown to everyone. Otherwise
                        // AuthorizeView renders it only for users in one of the comma-separated
                        // roles, e.g. "Admin,Editor", and shows nothing to other users because no
                        // NotAuthorized content is set.
                        if (string.IsNullOrEmpty(CreateButtonRoles))
                        {
                            AddCreateButton(toolbar);
                        }
                        else
                        {
                            toolbar.OpenComponent<AuthorizeView>(39);
                            toolbar.AddAttribute(40, "Roles", CreateButtonRoles);
                            toolbar.AddAttribute(41, "Authorized", (RenderFragment<AuthenticationState>)(state => authorized => AddCreateButton(authorized)));
                            toolbar.CloseComponent();
                        }
                    }

                    toolbar.CloseElement();
                }));
                layout.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "card border-0 bg-form-white mb-3 mt-3");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "card-body");
            builder.OpenComponent<DxTreeListWrapper>(46);
            builder.AddAttribute(47, "Data", Data);
            builder.AddAttribute(48, "AutoFitColumnsWidth", AutoFitColumnsWidth);
            builder.AddAttribute(49, "LocalStorageKey", LocalStorageKey);
            builder.AddAttribute(50, "ShowAllRows", ShowAllRows);
            builder.AddAttribute(51, "VisiblePageSizeSelector", VisiblePageSizeSelector);
            builder.AddAttribute(52, "CssClass", CssClass);
            builder.AddAttribute(53, "ColumnResizeMode", ColumnResizeMode);
            builder.AddAttribute(54, "KeyFieldName", KeyFieldName);
            builder.AddAttribute(55, "ParentKeyFieldName", ParentKeyFieldName);
            builder.AddAttribute(56, "ShowSearchBox", ShowSearchBox);
            builder.AddAttribute(57, "SelectionMode", SelectionMode);
            builder.AddAttribute(58, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, SelectedDataItemChanged));
            builder.AddAttribute(59, "SelectedDataItemsChanged", EventCallback.Factory.Create<IReadOnlyList<object>>(this, SelectedDataItemsChanged));
            // Wrapped so the wrapper always receives a non-null delegate. When the parameter is
            // null, the null-conditional skips the call.
            builder.AddAttribute(60, "OnCustomizeTreeListElement", new Action<TreeListCustomizeElementEventArgs>(e => OnCustomizeTreeListElement?.Invoke(e)));
            // Layout loading in the wrapper drives filter initialisation through this handler.
            builder.AddAttribute(61, "OnLayoutLoadeded", new EventHandler(OnTreeListLayoutLoaded));
            builder.AddAttribute(62, "TextWrapEnabled", TextWrapEnabled);
            builder.AddAttribute(63, "AutoExpandAllNodes", AutoExpandAllNodes);
            builder.AddAttribute(64, "ToggleDetailOnRowClick", ToggleDetailOnRowClick);
            builder.AddAttribute(65, "RowClick", EventCallback.Factory.Create<TreeListRowClickEventArgs>(this, RowClick));
            builder.AddAttribute(66, "Columns", (RenderFragment)(columns => columns.AddContent(67, Columns)));
            // Assigns TreeListWrapper only after the wrapper has rendered, which is why the first
            // render cannot use it.
            builder.AddComponentReferenceCapture(68, value => TreeListWrapper = (DxTreeListWrapper)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Only the first render sets the flag. The extra StateHasChanged produces the second
            // render in which the filter panel and toolbar controls appear. Later renders skip
            // this branch, so it does not loop.
            if (firstRender)
            {
                _gridInitialized = true;
                StateHasChanged();
            }
        }

        private void OnTreeListLayoutLoaded(object sender, EventArgs args)
        {
            // InitFilter's result decides whether a re-render is requested. A false result, or a
            // filter panel that has not rendered yet, leaves the view as it is.
            if (filter != null && filter.InitFilter())
                StateHasChanged();
        }

        /// <summary>
        /// Public, so a parent holding a reference can call it, and it is also bound to the refresh
        /// button. It does nothing before the wrapper and its TreeList exist.
        /// </summary>
        public void TreeListReload()
        {
            if (TreeListWrapper?.TreeList != null)
            {
                TreeListWrapper.TreeList.Reload();
            }

        }

    }
}
