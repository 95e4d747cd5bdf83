/*
 * Desktop platforms the game tells apart, with Unknown for any other.
 */
namespace BrivoRo.Animo
{
    public enum AnimoPlatform
    {
        Unknown,
        Windows,
        OSX,
        Linux
    }
}
