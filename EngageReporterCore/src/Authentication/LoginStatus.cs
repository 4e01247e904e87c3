namespace Engage.Core.Authentication
{
    /// <summary>
    /// The "status" of a login or Cognito lookup reply, sent as a name ("Success") or a number.
    /// </summary>
    public enum LoginStatus
    {
        Success,
        Failed
    }
}
