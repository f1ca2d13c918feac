// Stand-in for DevExpress Blazor's enums: DevExpress Blazor is served by no registry here, so the
// library builds against this replacement. Only the members that the library sets are listed.
namespace DevExpress.Blazor;

public enum ButtonRenderStyle { Primary, Secondary, Link, Dark, Light }

public enum ButtonRenderStyleMode { Contained, Outline }

public enum SizeMode { Medium, Large }

public enum DropDownPositionMode { Bottom }

public enum DropDownCloseMode { Close }

public enum FormLayoutGroupDecoration { None }

public enum Orientation { Horizontal, Vertical }

public enum GridColumnResizeMode { NextColumn }

public enum TreeListColumnResizeMode { NextColumn }

public enum GridSelectionMode { None, Single, Multiple }

public enum TreeListSelectionMode { Single, Multiple }

public enum GridDetailExpandButtonDisplayMode { Always, Never }

public enum GridPagerPosition { Top }

public enum TreeListPagerPosition { Top }

public enum PagerNavigationMode { InputBox }
