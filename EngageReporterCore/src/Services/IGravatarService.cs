/*
 * Declares Gravatar lookups by email: a presence check and a sized image source.
 */
namespace Engage.Reporter.Core.Services
{
    public interface IGravatarService
    {
        bool HasGravatarImage(string email);
        string GetGravatarImageSource(string email, int size, string defaultImage = "mp");
    }
}
