/// <summary>
/// A dialog or explorer window of a workbook set: its pending navigation, its bounds, and the
/// settings saved and loaded under a settings name.
/// </summary>
internal interface IWindowBounds
{
    DialogArgs GetPendingArgs();
    void SetPendingArgs(DialogArgs value);
    int Bottom { get; }
    int Height { get; set; }
    int Left { get; set; }
    int Right { get; }
    int Top { get; set; }
    int Width { get; set; }

    string GetSettingsName();
    void Close();
    /// <summary>
    /// width and height are the saved size; defaultWidth and defaultHeight the size used when
    /// none is saved.
    /// </summary>
    void GetBounds(out int left, out int top, out int width, out int height, out int defaultWidth, out int defaultHeight, out bool hasBounds);
    void LoadSettings();
    /// <summary>
    /// Brings an open window back to the front.
    /// </summary>
    void Restore();
    void SaveSettings();
    void SetBounds(int left, int top, int width, int height);
    void Show();
    /// <summary>
    /// Shows the window for the first time, owned by target.
    /// </summary>
    void Navigate(object target);
    void OnStatusChanged(object sender, StatusEventArgs e);
    void OnHostStateChanged(object sender, HostEventArgs e);
}
