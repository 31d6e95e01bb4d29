/// <summary>
/// Login contract: silent and Facebook-token logins by title, renaming, and an own-id check.
/// </summary>
public interface ILoginManager
{
    void SilentLogin(string titleId);
    void LoginWithFB(string accessToken, string titleId);
    void UpdateName(string userName);
    bool IsYou(string playFabId);
}
