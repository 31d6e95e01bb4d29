/*
 * At the end of each turn that began with a player tap, counts down every alarm on the board. An
 * alarm whose DecrementCounter returns true while the game is still Playing explodes. If at least
 * one alarm exploded, touch input is locked, and a coroutine releases the lock and ends the game
 * 1.2 seconds later.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace OBTETEC
{
    public class AlarmHandler : NormalBlockHandler
    {
        /// <summary>
        /// Lock token held from OnEndTurn until GameOverDelayed. Unlock must receive the same
        /// object that Lock returned.
        /// </summary>
        private object _lock;

        public AlarmHandler()
            : base()
        {
        }

        public override IEnumerator OnEndTurn(Board _Board, bool _PlayerTap)
        {
            if (_PlayerTap)
            {
                // Alarm block types are the range Alarm_Yellow to Alarm_Orange.
                List<Block> alarms = _Board.FindBlocks(T => (T.BlockType >= BlockType.Alarm_Yellow) && (T.BlockType <= BlockType.Alarm_Orange));

                bool isExploded = false;

                // Every alarm is decremented, even after another one has already exploded in this
                // loop.
                foreach (var AlarmBlock in alarms)
                {

                    var alarm = AlarmBlock as Alarm;
                    var result = alarm.DecrementCounter();
                    if(result && GameLoop.State == GameState.Playing)
                    {
                        alarm.TriggerExplodeAnimationThenDestroy();
                        isExploded = true;
                    }
                }

                if(isExploded)
                {
                    _lock = MonoBehaviourSingleton<TouchLockSingletonAdapter>.Instance.TouchLock.Lock("AlarmHandler.OnEndTurn");
                    LevelManager.m_Instance.StartCoroutine(GameOverDelayed());
                }
            }

            yield break;
        }

        private IEnumerator GameOverDelayed()
        {
            yield return new WaitForSeconds(1.2f);
            MonoBehaviourSingleton<TouchLockSingletonAdapter>.Instance.TouchLock.Unlock(_lock);
            GameLoop.State = GameState.GameOver;
        }
    }
}
