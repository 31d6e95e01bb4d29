/*
 * Runs the game to the board of level one and checks that board against the Level1 resource.
 * GridData is read as an array of columns, and each column holds one entry per row. Each entry's
 * BlockType must match the block type of the board space at the same column and row. The test also
 * requires that no errors were logged.
 */
using GameHost;
using Newtonsoft.Json.Linq;
using OBTETEC;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BoardLoadTests : GameTestBase
    {
        [Fact]
        public void LevelOnesFileIsLaidOnTheBoardCellByCell()
        {
            Host.Start();
            Host.Run("click LevelsMap.ScrollOrJumpToLevel 0 true");
            Engine.Run(60);
            Host.Run("click MenuPlay.Play");
            Engine.RunSeconds(6);

            var grid = (JArray)JObject.Parse(Resources.Load<TextAsset>("Levels/Level1").text)["GridData"];
            Board board = LevelManager.Instance.Board;
            for (int c = 0; c < grid.Count; c++)
            {
                for (int r = 0; r < ((JArray)grid[c]).Count; r++)
                {
                    BlockSpace space;
                    // GetSpace must succeed for every cell the file lists, so a board with fewer
                    // columns or rows than GridData fails here.
                    Assert.True(board.GetSpace(c, r, out space));
                    Assert.Equal((string)grid[c][r]["BlockType"], space.Content.BlockType.ToString());
                }
            }
            Assert.Empty(Debug.Errors);
        }
    }
}
