/// <summary>
/// Dialog bounds, with settings saved and loaded under a settings name.
/// </summary>
internal interface IWindowBounds
{
    DialogArgs GetArgs();
    void SetArgs(DialogArgs args);
    int Bottom { get; }
    int Height { get; set; }
    int Left { get; set; }
    int Right { get; }
    int Top { get; set; }
    int Width { get; set; }

    string GetSettingsName();
    void Close();
    /// <summary>
    /// locked reports whether the bounds are fixed.
    /// </summary>
    void GetBounds(out int x, out int y, out int width, out int height, out int right, out int bottom, out bool locked);
    void LoadSettings();
    void UpdateLayout();
    void Refresh();
    void SaveSettings();
    void SetBounds(int x, int y, int width, int height);
    void Show();
    void SetTag(object value);
    void OnStatusChanged(object sender, StatusEventArgs e);
    void OnHostChanged(object sender, HostEventArgs e);
}
