/// <summary>
/// Holds four inset fractions: left and top are stored as given, while right and bottom are stored
/// as 1 minus the given value by the constructor and their setters, and their getters undo that.
/// </summary>
internal struct Insets
{
    internal float leftInset;
    internal float topInset;
    internal float rightInset;
    internal float bottomInset;

    internal Insets(float left, float top, float right, float bottom)
    {
        this.leftInset = left;
        this.topInset = top;
        this.rightInset = 1f - right;
        this.bottomInset = 1f - bottom;
    }

    /// <summary>
    /// Exact float comparison of the stored fields; complements compare equal exactly when the
    /// given values do.
    /// </summary>
    public static bool operator ==(Insets first, Insets second)
    {
        if (first.leftInset == second.leftInset && first.topInset == second.topInset && first.rightInset == second.rightInset)
            return first.bottomInset == second.bottomInset;
        return false;
    }

    public static bool operator !=(Insets first, Insets second) => !(first == second);

    public override bool Equals(object obj) => obj is Insets && this == (Insets) obj;

    /// <summary>
    /// Each stored field times 255, truncated to int, lands in its own byte lane before the XOR: a
    /// stored left of 0.5 contributes 127 &lt;&lt; 24.
    /// </summary>
    public override int GetHashCode() => (int) (this.leftInset * 255f) << 24 ^ (int) (this.topInset * 255f) << 16 ^ (int) (this.rightInset * 255f) << 8 ^ (int) (this.bottomInset * 255f);

    /// <summary>
    /// Tests stored fields, so the empty value is left 0, top 0, right 1, bottom 1 as passed in.
    /// </summary>
    internal bool IsEmpty() => this.leftInset == 0.0 && this.topInset == 0.0 && this.rightInset == 0.0 && this.bottomInset == 0.0;

    internal float GetLeftInset() => this.leftInset;

    internal void SetLeftInset(float value) => this.leftInset = value;

    internal float GetTopInset() => this.topInset;

    internal void SetTopInset(float value) => this.topInset = value;

    internal float GetRightInset() => 1f - this.rightInset;

    internal void SetRightInset(float value) => this.rightInset = 1f - value;

    internal float GetBottomInset() => 1f - this.bottomInset;

    internal void SetBottomInset(float value) => this.bottomInset = 1f - value;

    /// <summary>
    /// Shows stored fields, so a right inset of 0.9 prints as about 0.1.
    /// </summary>
    public override string ToString() => "this.leftInset = " + leftInset + ", this.topInset = " + topInset + ", this.rightInset = " + rightInset + ", this.bottomInset = " + bottomInset;
}
