/*
 * Drives Facebook login and logout from Settings, the friends' leaderboard, the lives inbox and
 * invitations through host commands. The Facebook account the game sees is chosen per test by
 * writing its JSON to a file and pointing FB_ACCOUNT_FILE at it. Saved player data is read back
 * from a JSON file under DataPath, where Links maps an id prefixed with its platform to an account
 * key and Accounts holds each account's Data. The constructor and Dispose log out, clear the
 * recorded requests, events, friends and life transmissions and unset the account file, so each
 * test begins logged out with the default account.
 */
using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using GameHost;
using GameServers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Facebook sign-in from Settings, the friends' leaderboard, the lives inbox and invitations, with the sign-in stand-in's
    // accounts (a test's own account file stands for the player typing another account in the login dialog).
    public class SocialTests : GameTestBase
    {
        /// <summary>
        /// Facebook ids of the default account (Alex) and of the account in SamAccount, which lists
        /// Alex as its only friend.
        /// </summary>
        const string Alex = "100000000000001", Sam = "100000000000002";
        const string SamAccount = "{\"id\":\"100000000000002\",\"name\":\"Sam Rivers\",\"first_name\":\"Sam\",\"friends\":[{\"id\":\"100000000000001\",\"name\":\"Alex Sample\"}]}";


        public SocialTests()
        {
            // Logging out and clearing every recording in the constructor keeps a previous test's
            // session, friends or life transmissions from showing up here.
            FB.LogOut();
            FB.AppRequests.Clear();
            FB.AppEvents.Clear();
            FacebookManager.Friends.Clear();
            LivesServer.Transmissions.Clear();
            Account(null);
        }

        public override void Dispose()
        {
            Account(null);
            FB.LogOut();
            base.Dispose();
        }

        void Account(string json)
        {
            // With null the variable is removed, which returns the login to its default account;
            // otherwise the JSON is written to account.json under DataPath first.
            string path = json == null ? null : Path.Combine(DataPath, "account.json");
            if (path != null)
            {
                File.WriteAllText(path, json);
            }
            Environment.SetEnvironmentVariable("FB_ACCOUNT_FILE", path);
        }

        static void Do(params string[] lines)
        {
            foreach (string line in lines)
            {
                Assert.Equal("", Host.Run(line));
                // Thirty frames after each command give menus and requests time to settle before
                // the next command or assert.
                Engine.Run(30);
            }
        }

        // Settings' connect button; the login runs its course and Settings is closed again.
        static void Connect()
        {
            // The wait of 2 lets the login finish before Settings is closed through its close
            // handler.
            Do("click SettingsButton", "click FBLogin", "wait 2", "click Settings.OnCloseButtonOrOverlayClicked");
        }

        // Settings' logout button; the scene is rebuilt and its logged-out notice closed.
        static void Disconnect()
        {
            // The logged-out notice is closed so that later steps start with no menu open.
            Do("click SettingsButton", "click FBLogout", "wait 2", "click MenuConnectedToFB/Close");
        }

        /// <summary>
        /// The file is reparsed on every access, so each read sees the latest data the game saved.
        /// </summary>
        JObject Server => JObject.Parse(File.ReadAllText(Path.Combine(DataPath, "PlayFabStandIn.json")));

        JObject Saved(string facebookId)
        {
            JObject server = Server;
            // For example Saved(Alex) reads Links["facebook:" + Alex] to get an account key, then
            // returns that account's Data.
            return (JObject)server["Accounts"][(string)server["Links"]["facebook:" + facebookId]]["Data"];
        }

        [Fact]
        public void ALoginPaysItsRewardOnceSyncsTheSavedDataBothWaysAndALogoutClearsIt()
        {
            PlayerPrefs.SetInt(GameData.c_TotalStars, 7);
            PlayerPrefs.Save();
            Host.Start();
            Connect();

            Assert.True(GameData.IsFacebookLogged() && GameData.IsFacebookAutoLogin() && GameData.HasEstablishedFirstFBConnection());
            Assert.True(NetworkManager.Instance.IsFBLoggedIn);
            Assert.Equal(Alex, NetworkManager.facebookUserID);
            Assert.Equal("Alex", InitScript.playerName);
            Assert.NotNull(InitScript.profilePic);
            // Logging in adds 25 coins to the starting 100, and the saved copy holds the same 125
            // along with the 7 stars set beforehand.
            Assert.Equal("125", Host.Counter("Coins"));
            Assert.False(Menus.IsMenuOpen());
            Assert.True(Menus.GetMenu<GlobalLeaderboard>().LeaderBoardButton.activeSelf);
            JObject saved = Saved(Alex);
            Assert.Equal("7", (string)saved["TotalStars"]);
            Assert.Equal("125", (string)saved["Coins"]);
            Assert.Equal("1", (string)saved[GameData.c_WasAlreadyConnected]);
            Assert.NotNull(saved["StarInventory.CurrentStars"]);
            Assert.NotNull(saved["Charms.Mouse"]);
            // The device's android link and the Facebook link point to the same account, so both
            // ways of signing in reach one save.
            Assert.Equal(Server["Links"]["facebook:" + Alex], Server["Links"]["android:" + SystemInfo.deviceUniqueIdentifier]);

            LevelManager before = LevelManager.Instance;
            // The logout is run without closing its notice, so the notice's logged-out message can
            // be checked.
            Do("click SettingsButton", "click FBLogout", "wait 2");
            // A different LevelManager instance shows that the logout rebuilt the scene.
            Assert.NotSame(before, LevelManager.Instance);
            Assert.False(GameData.IsFacebookLogged() || GameData.IsFacebookAutoLogin() || FB.IsLoggedIn || NetworkManager.Instance.IsFBLoggedIn);
            Assert.False(Menus.GetMenu<GlobalLeaderboard>().LeaderBoardButton.activeSelf);
            Assert.Contains("menus open: MenuConnectedToFB  queued: none", Host.Show());
            Assert.Contains("MenuConnectedToFB/m_loggedOut/Message: ", Host.Show());
            Assert.DoesNotContain("m_loggedIn/Message", Host.Show());
            Do("click MenuConnectedToFB/Close");
            Assert.False(Menus.IsMenuOpen());

            // Progress made on another device is on the server: the next login brings it here, and pays nothing again.
            JObject server = Server;
            // Level 9 is written straight into the server save, standing for progress made on
            // another device, before logging in again.
            server["Accounts"][(string)server["Links"]["facebook:" + Alex]]["Data"]["Level"] = "9";
            File.WriteAllText(Path.Combine(DataPath, "PlayFabStandIn.json"), server.ToString());
            Connect();
            Assert.True(GameData.IsFacebookLogged());
            Assert.Equal(9, GameData.GetLastUnlockedLevelUnclamped());
            // Coins stay at 125, so the login reward is paid only once per account.
            Assert.Equal("125", Host.Counter("Coins"));
            Assert.Empty(Debug.Errors);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ACancelledOrUnconnectedLoginShowsNoConnectionAndGrantsNothing(bool cancelled)
        {
            // The cancelled case gives an account flagged cancel; the other keeps the default
            // account but points the connection check at a local address that is expected to fail.
            Account(cancelled ? "{\"id\":\"100000000000001\",\"cancel\":true}" : null);
            Host.Start();
            string check = NetworkManager.ConnectionCheckUrl;
            NetworkManager.ConnectionCheckUrl = cancelled ? check : "http://127.0.0.1:9/";
            try
            {
                Connect();
            }
            finally
            {
                // The connection check URL is a static, so it is restored in finally, even if
                // Connect throws.
                NetworkManager.ConnectionCheckUrl = check;
            }

            NoConnectionPopup popup = Menus.GetMenu<NoConnectionPopup>();
            Assert.True(Menus.IsOpen<NoConnectionPopup>());
            Assert.True(popup.FacebookIssueText.gameObject.activeSelf);
            Assert.False(popup.GeneralIssueText.gameObject.activeSelf);
            Assert.False(Menus.IsOpen<LoadingCat>());
            // Neither case may mark a login, pay coins or create a facebook link on the server.
            Assert.False(GameData.IsFacebookLogged() || GameData.HasEstablishedFirstFBConnection() || NetworkManager.Instance.IsFBLoggedIn);
            Assert.Equal("100", Host.Counter("Coins"));
            Assert.DoesNotContain("facebook:", Server["Links"].ToString());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TheFriendsLeaderboardRanksByLevelThenStarsAndTheirAvatarsStandOnTheMap()
        {
            // The friends' saves on the server (made on their own devices); Jo has never played.
            File.WriteAllText(Path.Combine(DataPath, "PlayFabStandIn.json"), new JObject
            {
                ["Accounts"] = new JObject
                {
                    ["S"] = new JObject { ["Data"] = new JObject { ["Level"] = "12", ["TotalStars"] = "30" } },
                    ["K"] = new JObject { ["Data"] = new JObject { ["Level"] = "12", ["TotalStars"] = "35" } },
                    ["L"] = new JObject { ["Data"] = new JObject { ["Level"] = "3", ["TotalStars"] = "6" } }
                },
                ["Links"] = new JObject { ["facebook:2"] = "S", ["facebook:3"] = "K", ["facebook:4"] = "L" }
            }.ToString());
            // Friend 5 has no server save, so it ranks last with blank level and stars, and it
            // gets no avatar on the map.
            Account("{\"id\":\"1\",\"first_name\":\"Alex\",\"friends\":[{\"id\":\"2\",\"name\":\"Sam\"},{\"id\":\"3\",\"name\":\"Kim\"},{\"id\":\"4\",\"name\":\"Lee\"},{\"id\":\"5\",\"name\":\"Jo\"}]}");
            PlayerPrefs.SetInt(GameData.c_TotalStars, 9);
            PlayerPrefs.Save();
            Host.Start();
            Connect();
            Do("click LeaderBoardButton");

            Assert.True(Menus.IsOpen<GlobalLeaderboard>());
            GlobalLeaderboardCell[] cells = Menus.GetMenu<GlobalLeaderboard>().GetComponentsInChildren<GlobalLeaderboardCell>();
            // The two friends at level 12 are ordered by stars, 35 before 30; levels are shown one
            // lower than saved (12 shows as 11), and the player ranks below the three friends with
            // saves.
            Assert.Equal(new[] { "1 Kim 11 35", "2 Sam 11 30", "3 Lee 2 6", "4 You 0 9", "5 Jo  " },
                cells.Select(c => string.Join(" ", c.GetComponentsInChildren<Text>().Select(t => t.text))));

            var avatars = UnityEngine.Object.FindObjectsOfType<FriendAvatar>().OrderBy(a => a.FriendData.Name);
            Assert.Equal(new[] { "Kim 12", "Lee 3", "Sam 12" }, avatars.Select(a => a.FriendData.Name + " " + a.FriendData.lastUnlockedLevel));
            // Avatars exist only for the three friends with saves, and each is placed under the
            // AvatarManager's transform.
            Assert.All(avatars, a => Assert.Same(UnityEngine.Object.FindObjectOfType<AvatarManager>().transform, a.transform.parent));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void ALifeAskedByOnePlayerIsSentByTheFriendAndAcceptedBackBelowTheCapOnly()
        {
            Host.Start();
            Connect();
            // The default account (Alex) asks its one friend for a life, which records a single
            // Asked transmission from Alex to Sam.
            Do("click InboxButton", "click AskLives", "click CheckBox", "click SubmitButton");
            LivesServer.Transmission asked = Assert.Single(LivesServer.Transmissions);
            Assert.Equal(("Asked", Alex, Sam), (asked.type, asked.sender, asked.recipient));

            Do("click InboxMenu.OnCloseButtonOrOverlayClicked");
            Disconnect();
            // Logging in as SamAccount shows the request as an inbox chip count of 1, and
            // accepting it replaces the request with a Sent transmission back to Alex.
            Account(SamAccount);
            Connect();
            Assert.Equal(1, Menus.GetMenu<InboxMenu>().Chip.Count);
            Do("click InboxButton");
            Assert.Equal("Alex Sample is out of lives", Menus.GetMenu<InboxMenu>().CellsRoot.GetComponentInChildren<Text>().text);
            Do("click LifeRequest(Clone)");
            LivesServer.Transmission sent = Assert.Single(LivesServer.Transmissions);
            Assert.Equal(("Sent", Sam, Alex), (sent.type, sent.sender, sent.recipient));

            Do("click InboxMenu.OnCloseButtonOrOverlayClicked");
            Disconnect();
            Account(null);
            Connect();
            Do("click InboxButton");
            Assert.Equal("Sam Rivers sent you a life", Menus.GetMenu<InboxMenu>().CellsRoot.GetComponentInChildren<Text>().text);

            // At the cap the life stays in the inbox and the lives counter shakes.
            Transform counter = GameObject.Find("LifesDisplay").transform.GetChild(0);
            // The counter's position is taken at rest so that the shake caused by accepting at the
            // lives cap can be seen as a change.
            Vector3 rest = counter.localPosition;
            Host.Run("click LifeRequest(Clone)");
            Engine.Run(3);
            Assert.NotEqual(rest, counter.localPosition);
            Engine.Run(30);
            // At the cap the same Sent transmission remains the only one and lives stay at 5, so
            // nothing was accepted.
            Assert.Same(sent, Assert.Single(LivesServer.Transmissions));
            Assert.Equal("5", Host.Counter("Lifes"));

            // With one life spent, accepting brings lives back to 5, records a SentBack
            // transmission to Sam and removes the request cell.
            InitScript.Instance.SpendLife();
            Do("click LifeRequest(Clone)");
            Assert.Equal("5", Host.Counter("Lifes"));
            LivesServer.Transmission back = Assert.Single(LivesServer.Transmissions);
            Assert.Equal(("SentBack", Alex, Sam), (back.type, back.sender, back.recipient));
            Assert.Null(GameObject.Find("LifeRequest(Clone)"));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void AnInvitationToAllFriendsGoesToTheFirst49Only()
        {
            // The account lists 60 invitable friends with ids invite-0 to invite-59.
            Account(new JObject { ["id"] = Alex, ["first_name"] = "Alex", ["invitable_friends"] = new JArray(Enumerable.Range(0, 60).Select(i => new JObject { ["id"] = "invite-" + i, ["name"] = "Friend " + i })) }.ToString());
            Host.Start();
            Connect();
            Do("click SettingsButton", "click InviteFriends", "wait 2");
            Assert.True(Menus.IsOpen<InviteFriendsWindow>());
            // Invite stays disabled until at least one friend is picked.
            Assert.False(Menus.GetMenu<InviteFriendsWindow>().Invite.interactable);

            // Friends picked one by one.
            Do("click Friend 0", "click Friend 1", "click Invite");
            Assert.Equal(new[] { "invite-0", "invite-1" }, (System.Collections.Generic.List<string>)Assert.Single(FB.AppRequests).Parameters["to"]);
            FB.AppRequests.Clear();
            Do("click RequestResultsWindow/Close", "click InviteFriends", "wait 2");

            // Selecting all of the 60 friends sends one request to only the first 49 ids, invite-0
            // to invite-48, and logs an invite event with the value 49.
            Do("click ToggleAll", "click Invite");
            FB.Record request = Assert.Single(FB.AppRequests);
            Assert.Equal(Enumerable.Range(0, 49).Select(i => "invite-" + i), (System.Collections.Generic.List<string>)request.Parameters["to"]);
            Assert.Contains(FB.AppEvents, e => e.Name == "fb_mobile_invite" && e.Value == 49);
            Assert.True(Menus.IsOpen<RequestResultsWindow>());
            Assert.Equal(I2.Loc.ScriptLocalization.InvitationSuccess, Menus.GetMenu<RequestResultsWindow>().text.text);
            Assert.False(Menus.IsOpen<InviteFriendsWindow>());
            Assert.True(GameData.HasInvitedFriendsToPlay());
            Assert.Empty(Debug.Errors);
        }
    }
}
