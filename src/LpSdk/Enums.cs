namespace LpSdk.Enum
{
    public enum BrowserType
    {
        IE,
        Gecko,
        Firefox
    }

    public enum HtmlElementEventEnum
    {
        Move,
        Click,
        MouseMove,
        MouseUp
    }

    /// <summary>
    /// How a SearchElement compares an attribute with its value.
    /// </summary>
    public enum SeachType
    {
        Equal,
        Like,
        RegEx
    }

    public enum FindType
    {
        Xpath,
        Options
    }
}
