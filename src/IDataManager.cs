/*
 * Player-data contract with one setter per kind of progress, plus SyncData and SetData. InitScript
 * listens to OnDataSynched and reloads lives and coins from GameData each time it fires.
 */
using System;
using System.Collections.Generic;

public interface IDataManager
{
    event Action OnDataSynched;

    void SyncData();
    void SetData(Dictionary<string, string> _Data);

    void SetPlayerLevel(int _Level);
    void SetPlayerScore(int _Level, int _Score);
    void SetStars();
    void SetBoosterData();
    void SetLifeData(bool _Immediate);
    void SetDifficultyData();
    void SetRate();
    void SetQuickLevelDone();
    void SetCatSelectorTuto();
    void SetPremiumCatUnlocked(string _Key);
    void SetAdsTimer(string _Value, string _Key);
    void SetWatchedAdsCount(int _Count, string _Key);
    void SetFriendsGiftReceived();
    void SetFBConnectionEstablished();
    void SetCTCData(string _Key, int _Hash, int _Level);
    void SetQuestComplete(string _Key, string _Ticks);
    void SetWelcomePackageBought();
    void SetHalloweenPackageBought();
    void SetChristmasPackageBought();
    void SetUniquePurchase(string _PurchaseId);
}
