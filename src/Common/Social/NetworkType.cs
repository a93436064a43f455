/*
 * Tells Facebook from Twitter, with Facebook as the default value.
 */
namespace Common.Social
{
    public enum NetworkType
    {
        Facebook,
        Twitter
    }
}
