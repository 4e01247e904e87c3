namespace Reporter.Interfaces
{
    /// <summary>
    /// Implemented by the platform project: the base address of the app's local web assets.
    /// </summary>
    public interface IWebViewBaseUrl
    {
        string Get();
    }
}
