namespace Engage.Core.Authentication
{
    public class LoginRequest
    {
        public string OrganisationId { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The device's user agent string.
        /// </summary>
        public string DeviceId { get; set; }
    }
}
