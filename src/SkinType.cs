/// <summary>
/// Two skin kinds, Normal at 0 and Premium at 1.
/// </summary>
public enum SkinType
{
    Normal, Premium
}
