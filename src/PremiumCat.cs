/// <summary>
/// Kinds of premium cat, given as Cat rewards and paired with sprites.
/// </summary>
public enum PremiumCat
{
    Welcome, Halloween, Christmas
}
