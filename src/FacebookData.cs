/*
 * Reads the logged-in player's profile from the Facebook Graph API and hands it to the two
 * analytics services. Start ties the leaderboard's activation to the login event. On every data
 * sync it calls Populate, whose callback forwards the shared User object to AppsFlyerManager and
 * Elastic.
 */
using UnityEngine;
using System.Collections;
using System;
using Zenject;

public class FacebookData : MonoBehaviour
{
    public class User
    {
        public string firstName;
        public string lastName;
        public string gender;
        public string ageRange;
    }

    private User user = new User();

    [Inject]
    private GlobalLeaderboard m_Leaderboard;

    // Use this for initialization
    void Start()
    {
        NetworkManager.OnFBLoginEvent +=  new NetworkManager.NetworkEvents(m_Leaderboard.ActiveLeaderBoard);

        // Runs on each sync, so the profile is fetched and sent to AppsFlyer every time. Elastic
        // filters repeats with its own stored flag.
        NetworkManager.dataManager.OnDataSynched += () =>
        {
            Populate(()=>
            {
                AppsFlyerManager.Instance.SendFacebookConnect(user);
                Elastic.Instance.OnFBConnection(user);
            });
        };
    }
    public void Populate(Action callback)
    {
        // On an error result the callback is not called and nothing is sent. Fields absent from
        // the response keep whatever the shared User held before.
        Facebook.Unity.FB.API("/me?fields=first_name,last_name,gender,age_range", Facebook.Unity.HttpMethod.GET, (result) =>
        {
            if(string.IsNullOrEmpty(result.Error))
            {
                if(result.ResultDictionary.ContainsKey("first_name"))
                {
                    user.firstName = "" + result.ResultDictionary["first_name"];
                }
                if(result.ResultDictionary.ContainsKey("last_name"))
                {
                    user.lastName = "" + result.ResultDictionary["last_name"];
                }
                if(result.ResultDictionary.ContainsKey("gender"))
                {
                    user.gender = "" + result.ResultDictionary["gender"];
                }
                if (result.ResultDictionary.ContainsKey("age_range"))
                {
                    // Only the lower bound of the age range is kept; a range with min 21 stores
                    // the text 21.
                    if(((System.Collections.Generic.IDictionary<string, object>)result.ResultDictionary["age_range"]).ContainsKey("min"))
                        user.ageRange = "" + ((System.Collections.Generic.IDictionary<string, object>)result.ResultDictionary["age_range"])["min"];
                }
                callback();
            }
        }
        );
    }
}
