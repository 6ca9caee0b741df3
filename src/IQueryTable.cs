/// <summary>
/// The tooltips a view shows over itself, one per Rotation key.
/// </summary>
internal interface IQueryTable
{
    /// <summary>
    /// Hides and disposes every tooltip; the tooltips are not usable afterwards.
    /// </summary>
    void Close();
    void Hide(Rotation key);
    void HideAll();
    /// <summary>
    /// Hides the tooltips once the focus has left the view.
    /// </summary>
    void HideIfFocusLost();
    /// <summary>
    /// Shows text with a title and icon at x, y in the view for duration milliseconds.
    /// </summary>
    void Show(Rotation key, Precision icon, string title, string text, int x, int y, int duration, bool fading);
}
