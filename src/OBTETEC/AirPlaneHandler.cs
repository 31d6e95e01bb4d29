/*
 * Handles air planes in two stages. The first qualifying hit on a plane that is not yet activated
 * takes it off its space, starts its pre-activation coroutine and records it in m_flyingPlanes; a
 * hit on a plane that is already activated collects it. At the end of the turn, OnEndTurn runs the
 * Activate coroutine of every recorded plane, waits for all of them, checks the combo booster and
 * empties the list.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace OBTETEC
{
    public class AirPlaneHandler : BlockHandler
    {
        /// <summary>
        /// Planes launched during the current turn. Process fills the list, and only the end of
        /// OnEndTurn clears it.
        /// </summary>
        readonly List<AirPlane> m_flyingPlanes = new List<AirPlane>();

        public AirPlaneHandler() : base() { }

        public override int PriorityOrder()
        {
            return 1;
        }

        public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
        {

            switch (_Context.Context)
            {

                case ETriggerContext.PowerUp:
                case ETriggerContext.Laser:
                case ETriggerContext.Duster:
                case ETriggerContext.Scoop:
                case ETriggerContext.YarnBall:
                case ETriggerContext.DoubleYarnBall:
                    if (_Target.IsUnderCageEffect())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    }
                    return Process(ref _OutFinalActions, _Target as AirPlane);

                // A pumpkin effect is lifted by any neighbouring match, whatever its colour.
                case ETriggerContext.MatchNear:
                    if (_Target.IsPumpkined())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    }

                    // A match only counts when its colour matches the plane; this relies on the
                    // plane goals being ordered from AirPlane_Yellow in the same order as the match
                    // colours.
                    if (_Target.AsSecondaryGoal() == CollectGoal.AirPlane_Yellow + (int)_Context.MatchColor)
                    {
                        if (_Target.IsCaged())
                        {
                            _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                            return true;
                        }
                        return Process(ref _OutFinalActions, _Target as AirPlane);
                    }

                    // A match of another colour leaves the plane untouched, and the trigger is
                    // reported as not handled.
                    break;

                case ETriggerContext.Transform:
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    return true;

            }

            return false;

        }

        /// <summary>
        /// Always returns true. The plane's space is emptied at once, so the board no longer finds
        /// the plane there. The plane is collected only by a later hit that finds Activated already
        /// true.
        /// </summary>
        public bool Process(ref Dictionary<Block, EFinalAction> outFinalActions, AirPlane plane)
        {
            if (!plane.Activated)
            {
                m_flyingPlanes.Add(plane);

                plane.Space.Content = null;
                LevelManager.Instance.StartCoroutine(plane.PreActivate());
            }
            else
            {
                outFinalActions.Add(plane, EFinalAction.Collect);
            }
            return true;
        }

        public override IEnumerator OnEndTurn(Board _Board, bool _PlayerTap)
        {
            // Every Activate coroutine is started first and then awaited in turn, so the planes
            // fly at the same time and the loop ends when the last one finishes.
            var coroutines = m_flyingPlanes.Select(plane => LevelManager.Instance.StartCoroutine(plane.Activate())).ToArray();
            foreach (var coroutine in coroutines)
            {
                yield return coroutine;
            }
            ComboManager.CheckComboBooster();
            m_flyingPlanes.Clear();
        }
    }
}
