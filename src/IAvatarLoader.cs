/// <summary>
/// Anything that can display an avatar picture when ShowPicture is called.
/// </summary>
public interface IAvatarLoader
{
    void ShowPicture();
}
