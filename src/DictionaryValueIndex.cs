/// <summary>
/// Index of a placeholder for the AddKeyFor* methods of LocalizationDictionaryHelper:
/// First fills "[VALUE]", Second fills "[VALUE1]".
/// </summary>
public static class DictionaryValueIndex
{
    public const int First = 0;
    public const int Second = 1;
}
