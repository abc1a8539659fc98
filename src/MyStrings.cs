/*
 * Named strings of the directive view. Each key's value is its string id in the strings files;
 * they are placeholder ids in the reserved block 990101+.
 */
public static class MyStrings
{
    public enum Keys
    {
        QUEST_DIRECTIVE_HEADER_TOP = 990101,
        QUEST_DIRECTIVE_HEADER_DATE = 990102
    }
}
