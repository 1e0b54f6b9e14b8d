using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

/// <summary>
/// Панель из сворачиваемых разделов с заголовками.
/// </summary>
public sealed partial class ControlFilterHost
{
    private readonly Dictionary<string, object> settings = new Dictionary<string, object>();

    public bool PreFilterMessage(ref Message m) => throw new NotImplementedException();

    /// <summary>
    /// Adds a titled section holding the control.
    /// </summary>
    public void AddSection(Control content, string title, string hint, double weight, bool? collapsed,
        object p6, object p7, object p8, object p9, object p10, object p11, object p12) => throw new NotImplementedException();

    private void Set(object value, [CallerMemberName] string name = null) => settings[name.Substring(3)] = value;

    public void SetAutoArrange(bool value) => Set(value);
    public void SetAllowZoom(bool value) => Set(value);
    public void SetZoomInKeys(CanvasFlags value) => Set(value);
    public void SetZoomInStep(int value) => Set(value);
    public void SetZoomOutKeys(CanvasFlags value) => Set(value);
    public void SetZoomOutStep(int value) => Set(value);
    public void SetAllowScroll(bool value) => Set(value);
    public void SetTheme(object value) => Set(value);
    public void SetContentPadding(Padding value) => Set(value);
    public void SetHeaderColor(Color? value) => Set(value);
    public void SetHeaderPadding(Padding? value) => Set(value);
    public void SetItemPadding(Padding value) => Set(value);
    public void SetItemColor(Color? value) => Set(value);
    public void SetShowHeaders(bool value) => Set(value);
    public void SetShowBorders(bool value) => Set(value);
    public void SetTitle(string value) => Set(value);
    public void SetSplitterEnabled(bool value) => Set(value);
    public void SetTopPanelVisible(bool value) => Set(value);
    public void SetBottomPanelVisible(bool value) => Set(value);
    public void SetLeftPanelVisible(bool value) => Set(value);
    public void SetRightPanelVisible(bool value) => Set(value);
    public void SetSplitterCursor(Cursor value) => Set(value);
    public void SetSplitterVisible(bool value) => Set(value);
    public void SetSplitterWidth(int value) => Set(value);
    public void SetAllowResize(bool value) => Set(value);
    public void SetScrollMargin(Padding value) => Set(value);
    public void SetShowToolTips(bool value) => Set(value);
    public void SetAllowCollapse(bool value) => Set(value);
    public void SetLayout(object value) => Set(value);
    public void SetMinScale(double value) => Set(value);
    public void SetGridStep(int value) => Set(value);
    public void SetMaxWidth(int value) => Set(value);
    public void SetMaxHeight(int value) => Set(value);
    public void SetRowHeight(int value) => Set(value);
    public void SetScale(double value) => Set(value);
    public void SetReadOnly(bool value) => Set(value);
    public void SetAutoSizeItems(bool value) => Set(value);
    public void SetSnapToGrid(bool value) => Set(value);
    public void SetItemMargin(Padding? value) => Set(value);
    public void SetSplitterDistance(int value) => Set(value);
    public void SetShowGroups(bool value) => Set(value);
    public void SetShowItems(bool value) => Set(value);
    public void SetShowLabels(bool value) => Set(value);
    public void SetShowValues(bool value) => Set(value);
    public void SetShowGrid(bool value) => Set(value);
    public void SetSmoothScroll(bool value) => Set(value);
    public void SetAnimate(bool value) => Set(value);
    public void SetDoubleBuffering(bool value) => Set(value);
    public void SetWrapItems(bool value) => Set(value);
    public void SetFilterText(string value) => Set(value);
}
