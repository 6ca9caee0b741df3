/// <summary>
/// A control item with value, checked, enabled and visible get/set pairs, plus name, tag, text and
/// child items.
/// </summary>
internal interface IControlItem
{
    object GetValue();
    void SetValue(object value);

    bool GetChecked();
    void SetChecked(bool value);

    bool GetEnabled();
    void SetEnabled(bool value);

    bool GetVisible();
    void SetVisible(bool value);

    string Name { get; set; }
    object Tag { get; set; }
    string Text { get; set; }
    void SetItems(IControlItem[] value);
}
