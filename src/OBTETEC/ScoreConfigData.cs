/*
 * Score values per kind of piece and per remaining move, which Load fills from the ScoreConfig
 * JSON text resource.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace OBTETEC
{
    public class ScoreConfigData
    {
        public int BaseItemScore;
        public int PowerUpScore;
        public int ToyScore;
        public int RemainingMovesScore;

        public void Load()
        {
            JsonConvert.PopulateObject(Resources.Load<TextAsset>("ScoreConfig").text, this);
        }
    }
}
