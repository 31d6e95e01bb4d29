/// <summary>
/// Base check that always passes; subclasses such as DateCondition override Check.
/// </summary>
public class Condition
{
    public virtual bool Check()
    {
        return true;
    }
}
