namespace ZenvaVex.Tabs
{
    /// <summary>A tab of the main window; Text is the caption of its tab.</summary>
    internal interface ITabItem
    {
        string Text { get; }
    }
}
