/*
 * Kind of content in a help topic: text or image.
 */
namespace ProjectAutomata
{
    public enum HelpTopicContentType
    {
        TEXT,
        IMAGE
    }
}
