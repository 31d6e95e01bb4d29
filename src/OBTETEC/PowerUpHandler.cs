/*
 * Decides what a triggered power-up block (a mouse, vertical mouse, dynamite or coloured yarnball)
 * does, writing final actions into the caller's dictionary and, when it fires, building an output
 * trigger that lists the blocks it hits. TryTrigger picks by trigger context between cage, bubble
 * and collect outcomes and ProcessPowerUp, and only a player tap lets ProcessPowerUp look for a
 * combo with neighbouring power-ups. A combo goes through TriggerComplexEffect and
 * SetupComplexTrigger, and a lone power-up goes through TriggerSimpleEffect and
 * SetupSimpleTrigger. Both paths pass their hit lists through RearrangeMatches so yarnballs sit
 * last. Besides the LevelManager singleton's board, the passed TriggerContext carries state
 * between calls: the first effect creates its OutputTrigger, and later ones extend it or leave it
 * as it is.
 */
using System.Collections.Generic;
using System.Linq;
using OBTETEC.Effects;
using UnityEngine;

namespace OBTETEC {
    public class PowerUpHandler : BlockHandler {
        /// <summary>
        /// Returns true when the target reacts to this context. Dictionary.Add throws if a block is
        /// already a key, so a block must get at most one entry per dictionary. False adds nothing;
        /// that happens for a caged target on a tap or move-in, a non-pumpkined target on a nearby
        /// match, and any context not listed.
        /// </summary>
        public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions) {
            switch (_Context.Context) {
                // A double-yarnball sweep only uncages or collects the power-up and never fires
                // its own effect.
                case ETriggerContext.DoubleYarnBall:
                    if (_Target.IsUnderCageEffect()) {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                    } else {
                        _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    }
                    return true;
                // A single yarnball's hit fires the power-up alone, with no cage check and no
                // combo search.
                case ETriggerContext.YarnBall:
                    return ProcessPowerUp(_Target, _Context, _OutFinalActions, false);
                // Only a tap allows a combo search; a caged power-up ignores the tap.
                case ETriggerContext.PlayerTap:
                    if (_Target.IsUnderCageEffect()) { return false;
                    }
                    return ProcessPowerUp(_Target, _Context, _OutFinalActions);
                // In these four contexts a cage absorbs the whole hit; an uncaged target fires
                // alone.
                case ETriggerContext.PowerUp:
                case ETriggerContext.PreWin:
                case ETriggerContext.Duster:
                case ETriggerContext.Scoop:
                    if (_Target.IsUnderCageEffect()) {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    }
                    return ProcessPowerUp(_Target, _Context, _OutFinalActions, false);
                // A caged block that is moved into reaches the final return false.
                case ETriggerContext.MovedInto:
                    if (!_Target.IsUnderCageEffect()) {
                        return ProcessPowerUp(_Target, _Context, _OutFinalActions, false);
                    } else {
                        break;
                    }

                // A laser never fires the power-up: it uncages, pops a bubble and collects, or
                // just collects.
                case ETriggerContext.Laser:
                    if (_Target.IsUnderCageEffect()) {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                    }
                    else if(_Target.Space.HasBubble()) {
                        _OutFinalActions.Add(_Target, EFinalAction.PopBubbleAndCollect);
                    } else {
                        _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    }
                    return true;

                case ETriggerContext.MatchNear:
                    if (_Target.IsPumpkined()) {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    }
                    break;
                // Transform collects unconditionally, ignoring cage and bubble.
                case ETriggerContext.Transform:
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Always returns true. With _CanBeComplex set, more than one neighbouring space holding a
        /// touchable power-up starts a combo. Otherwise, and always when _CanBeComplex is false,
        /// the target fires its simple effect alone.
        /// </summary>
        private bool ProcessPowerUp(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions, bool _CanBeComplex = true) {
            if(_CanBeComplex) {
                var neighboors = new List<BlockSpace>();
                _Target.Space.FindInNeighboors(ref neighboors, (BlockSpace T) => {
                   return T.Content != null && T.Content.IsPowerUp() && T.Content.IsValidToTouch();
               });
                if (neighboors.Count > 1) {
                    TriggerComplexEffect(_Target, _Context, neighboors, _OutFinalActions);
                    return true;
                }
            }
            TriggerSimpleEffect(_Target, _Context, _OutFinalActions);
            return true;
        }
        /// <summary>
        /// Classifies the combo from the neighbour blocks and builds the list of blocks it hits. It
        /// marks the partner power-up with shouldFinalizeItself false and passes everything to
        /// SetupComplexTrigger, which also collects every neighbour block.
        /// </summary>
        private void TriggerComplexEffect(Block _Target, TriggerContext _Context, List<BlockSpace> _Neighboors, Dictionary<Block, EFinalAction> _OutFinalActions) {
            var neighboorBlocks = _Neighboors.ToBlocks();
			var mouseCount = neighboorBlocks.Count(T => T.BlockType == BlockType.Mouse || T.BlockType == BlockType.MouseVertical);
			var dynamCount = neighboorBlocks.Count(T => T.BlockType == BlockType.Dynamite);
			// Anything that is neither a mouse kind nor dynamite is counted as yarn.
			var yarnCount = neighboorBlocks.Count - mouseCount - dynamCount;
			List<Block> match = null;
			
            // First matching rule wins: exactly one yarnball, then two or more yarnballs, two or
            // more dynamite, one dynamite, two or more mice. For example, two mice and one
            // dynamite give MouseDynamite, while one yarnball with two dynamite gives
            // YarnballOther.
            ComboType comboType = ComboType.None;
            if (yarnCount == 1) {
                comboType = ComboType.YarnballOther;
            } else if (yarnCount >= 2) {
                comboType = ComboType.DoubleYarnball;
            } else if (dynamCount >= 2) {
                comboType = ComboType.DoubleDynamite;
            }  else if(dynamCount >= 1) {
                comboType = ComboType.MouseDynamite;
            } else if(mouseCount >= 2) {
                comboType = ComboType.DoubleMouse;
            }

            if (comboType == ComboType.YarnballOther) {
                List<BlockSpace> flashSpaces = null;
                // Only a yarnball sets flashSpaces, to the board spaces whose content matches its
                // colour goal; mice and dynamite leave it as it is.
                foreach (var neighboor in _Neighboors) {

                    switch (neighboor.Content.BlockType) {

						case BlockType.Dynamite:
                        case BlockType.Mouse:
                        case BlockType.MouseVertical:
                            break;
						case BlockType.YarnBall_Blue:
                        flashSpaces = LevelManager.Instance.Board.FindSpace(T => T.ContentIsMatchingGoal(CollectGoal.Blue));
                        break;
                        case BlockType.YarnBall_Green:
                        flashSpaces = LevelManager.Instance.Board.FindSpace(T => T.ContentIsMatchingGoal(CollectGoal.Green));
                        break;
                        case BlockType.YarnBall_Orange:
                        flashSpaces = LevelManager.Instance.Board.FindSpace(T => T.ContentIsMatchingGoal(CollectGoal.Orange));
                        break;
                        case BlockType.YarnBall_Purple:
                        flashSpaces = LevelManager.Instance.Board.FindSpace(T => T.ContentIsMatchingGoal(CollectGoal.Purple));
                        break;
                        case BlockType.YarnBall_Red:
                        flashSpaces = LevelManager.Instance.Board.FindSpace(T => T.ContentIsMatchingGoal(CollectGoal.Red));
                        break;
                        case BlockType.YarnBall_Yellow:
                        flashSpaces = LevelManager.Instance.Board.FindSpace(T => T.ContentIsMatchingGoal(CollectGoal.Yellow));
                        break;
                    }
                }

                // Any dynamite among the neighbours makes every matched space dynamite; otherwise
                // they become mice.
                var powerType = dynamCount > 0 ? BlockType.Dynamite : BlockType.Mouse;
                
                Block yarnball, powerup;
                // The yarnball test is a BlockType range, so all yarnball colours must stay
                // contiguous from YarnBall_Yellow to YarnBall_Orange. A yarnball target takes as
                // partner the first other neighbour of powerType's kind; otherwise the target is
                // the power-up and the partner is the first other yarnball.
                if (_Target.BlockType >= BlockType.YarnBall_Yellow && _Target.BlockType <= BlockType.YarnBall_Orange) {
                    yarnball = _Target;
                    if (powerType == BlockType.Mouse) {
                        powerup = neighboorBlocks.FindAll(T => T != _Target && (T.BlockType == BlockType.Mouse || T.BlockType == BlockType.MouseVertical))[0];
                    } else {
                        powerup = neighboorBlocks.FindAll(T => T != _Target && T.BlockType == BlockType.Dynamite)[0];
                    }
                } else {
                    yarnball = neighboorBlocks.FindAll(T => T != _Target && (T.BlockType >= BlockType.YarnBall_Yellow && T.BlockType <= BlockType.YarnBall_Orange))[0];
                    powerup = _Target;
                }


                match = new List<Block>();
                
                // Each matching space is transformed into the power-up, with a fresh random mouse
                // type per space for mice. The space's content takes the new block's sprite and
                // sorting order and joins match, while the returned block goes to Collect.
                foreach (BlockSpace space in flashSpaces) {
                    BlockType bt = powerType;


                    if (powerType == BlockType.Mouse ) {
                        bt = ItemDropManager.Instance.GetRandomMouseType();
						
                    }

                    var stateBlock = space.TransformInto(bt);

                    space.Content.Renderer.sprite = stateBlock.Renderer.sprite;
                    match.Add(space.Content);
					space.Content.Renderer.sortingOrder = stateBlock.Renderer.sortingOrder;

                    LevelManager.Instance.Collect(stateBlock);
				}
                   

                SetupComplexTrigger(_Target, comboType, _Context, neighboorBlocks, match, ETriggerContext.YarnBall, _OutFinalActions);


                // The partner, not the target, is told not to finalize itself.
                var finalPowerup = _Target == yarnball ? powerup : yarnball;
				finalPowerup.shouldFinalizeItself = false;




                LevelManager.Instance.DisplayGrazyWord(dynamCount > 0 ? GratzWord.Awesome : GratzWord.Nice);
            } else {
            
                Block anyPowerup = null;
                // Double yarnball hits every board block except the combo's neighbours. It returns
                // early, skipping the shared removal and the PowerUp-context setup below.
                if (comboType == ComboType.DoubleYarnball) {
                    anyPowerup = neighboorBlocks.FindAll(T => T != _Target && T.BlockType != BlockType.Mouse && T.BlockType != BlockType.MouseVertical && T.BlockType != BlockType.Dynamite)[0];

                    match = LevelManager.Instance.Board.GetAllBlocks();
                    match.RemoveAll(T => neighboorBlocks.Contains(T));

					anyPowerup.shouldFinalizeItself = false;

                    SetupComplexTrigger(_Target, comboType, _Context, neighboorBlocks, match, ETriggerContext.DoubleYarnBall, _OutFinalActions);
                    LevelManager.Instance.DisplayGrazyWord(GratzWord.Wonderful);
                    return;
                } else if (comboType == ComboType.DoubleDynamite) {
                    anyPowerup = neighboorBlocks.FindAll(T => T != _Target && T.BlockType == BlockType.Dynamite)[0];
                    
                    // Size 3 here, against size 1 for a single dynamite's simple effect.
                    var matchSpaces = LevelManager.Instance.Board.GetArea( _Target.Space.Column, _Target.Space.Row,3);
                    match = matchSpaces.ToBlocks();
                    RearrangeMatches(match);
					
                    LevelManager.Instance.DisplayGrazyWord(GratzWord.Awesome);

                } else if(comboType == ComboType.MouseDynamite) {
                    anyPowerup = neighboorBlocks.FindAll(T => T != _Target && (T.BlockType == BlockType.Mouse || T.BlockType == BlockType.MouseVertical || T.BlockType == BlockType.Dynamite))[0];
                    
                    // Cross size 1 for mouse plus dynamite; two mice below use size 0.
                    match = LevelManager.Instance.Board.GetCrossArea(_Target.Space.Column, _Target.Space.Row,1).ToBlocks();
                    RearrangeMatches(match);
                    
                    LevelManager.Instance.DisplayGrazyWord(GratzWord.Nice);
                } else if (comboType == ComboType.DoubleMouse) {
                    anyPowerup = neighboorBlocks.FindAll(T => T != _Target && (T.BlockType == BlockType.Mouse || T.BlockType == BlockType.MouseVertical))[0];
                    match = LevelManager.Instance.Board.GetCrossArea(_Target.Space.Column, _Target.Space.Row,0).ToBlocks();

                    RearrangeMatches(match);
					
                    LevelManager.Instance.DisplayGrazyWord(GratzWord.Nice);
                }
               


                anyPowerup.shouldFinalizeItself = false;

                // Neighbour blocks leave the hit list because SetupComplexTrigger collects each of
                // them directly.
                if (match != null) {
					match.RemoveAll(T => neighboorBlocks.Contains(T));
                }
                SetupComplexTrigger(_Target, comboType, _Context, neighboorBlocks, match, ETriggerContext.PowerUp, _OutFinalActions);
            }

        }
        /// <summary>
        /// Combo kinds chosen from the neighbour counts; None stays when no rule applies.
        /// </summary>
        private enum ComboType { None, DoubleMouse, DoubleDynamite, MouseDynamite, YarnballOther, DoubleYarnball }

		/// <summary>
		/// Gives the incoming context's first chain link the ComboStart finalizer at the target's
		/// space. Only when no output trigger exists yet does it create one of contextType over the
		/// triggered blocks, with a combo-specific finalizer on its first link. Every neighbour
		/// block then gets PopBubbleAndCollect when its space has a bubble, else Collect.
		/// </summary>
		private static void SetupComplexTrigger(Block _Target, ComboType comboType, TriggerContext _Context, List<Block> neighboorBlocks, List<Block> triggered, ETriggerContext contextType, Dictionary<Block, EFinalAction> _OutFinalActions) {
            RearrangeMatches(triggered);


			_Context.chainLinks[0].Finalizer = MonoBehaviourSingleton<FXDatabase>.Instance.ComboStart;
            _Context.chainLinks[0].SetSource(BlockType.Empty, _Target.Space);
            if (_Context.OutputTrigger == null) {
                _Context.OutputTrigger = new TriggerContext(contextType, triggered);
                var l = _Context.OutputTrigger.chainLinks[0];
                l.SetSource(BlockType.Empty, _Target.Space);


				switch (comboType) {
                    case ComboType.YarnballOther:
						l.Finalizer = MonoBehaviourSingleton<FXDatabase>.Instance.ComboYarnFinalizer;
                        // The Empty source set just above is replaced by the first yarnball
                        // neighbour's colour.
                        l.SetSource(neighboorBlocks.Find(b => YarnBall.IsYarnball(b.BlockType)).BlockType, _Target.Space);
                        break;
                    case ComboType.DoubleYarnball:
						l.Finalizer = MonoBehaviourSingleton<FXDatabase>.Instance.DoubleYarnFinalizer;
                        break;
                    case ComboType.DoubleDynamite:
                        l.Finalizer = MonoBehaviourSingleton<FXDatabase>.Instance.DoubleDynamiteFinalizer;
                        break;
                    case ComboType.DoubleMouse:
						l.Finalizer = MonoBehaviourSingleton<FXDatabase>.Instance.DoubleMouseFinalizer;
                        break;
                    case ComboType.MouseDynamite:
						l.Finalizer = MonoBehaviourSingleton<FXDatabase>.Instance.MouseDynamiteFinalizer;
                        break;
                    default:
                        break;
                }
            }


				foreach (Block neighboor in neighboorBlocks) {
					// A neighbour with no space is simply collected.
					if (neighboor.Space != null && neighboor.Space.HasBubble()) {
						_OutFinalActions.Add(neighboor, EFinalAction.PopBubbleAndCollect);
					} else {
						_OutFinalActions.Add(neighboor, EFinalAction.Collect);
					}
				}
        }
        /// <summary>
        /// Chooses the hit spaces from the target's type and builds or extends the output trigger.
        /// It then gives the target PopBubbleAndCollect if its space has a bubble, else Collect.
        /// </summary>
        private void TriggerSimpleEffect(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions) {
            List<BlockSpace> matches = null;
            // Mouse takes its whole row, vertical mouse its column and dynamite GetArea with size
            // 1, each without the target's own space. A yarnball takes every space whose content
            // matches its colour goal and keeps its own space if it matches.
            switch (_Target.BlockType) {
                case BlockType.Mouse:
                    matches = LevelManager.Instance.Board.GetRow(_Target.Space.Row);
                    matches.Remove(_Target.Space);
                    break;
                case BlockType.MouseVertical:
                    matches = LevelManager.Instance.Board.GetColumn(_Target.Space.Column);
                    matches.Remove(_Target.Space);
                    break;
                case BlockType.Dynamite:
                    matches = LevelManager.Instance.Board.GetArea(_Target.Space.Column, _Target.Space.Row, 1);
                    matches.Remove(_Target.Space);
                    break;
                case BlockType.YarnBall_Blue:
                    matches = LevelManager.Instance.Board.FindSpace(T => T.ContentIsMatchingGoal(CollectGoal.Blue));
                    break;
                case BlockType.YarnBall_Green:
                    matches = LevelManager.Instance.Board.FindSpace(T => T.ContentIsMatchingGoal(CollectGoal.Green));
                    break;
                case BlockType.YarnBall_Orange:
                    matches = LevelManager.Instance.Board.FindSpace(T => T.ContentIsMatchingGoal(CollectGoal.Orange));
                    break;
                case BlockType.YarnBall_Purple:
                    matches = LevelManager.Instance.Board.FindSpace(T => T.ContentIsMatchingGoal(CollectGoal.Purple));
                    break;
                case BlockType.YarnBall_Red:
                    matches = LevelManager.Instance.Board.FindSpace(T => T.ContentIsMatchingGoal(CollectGoal.Red));
                    break;
                case BlockType.YarnBall_Yellow:
                    matches = LevelManager.Instance.Board.FindSpace(T => T.ContentIsMatchingGoal(CollectGoal.Yellow));
                    break;
            }

            SetupSimpleTrigger(_Context, _Target, matches);

            if(_Target.Space != null && _Target.Space.HasBubble()) {
                _OutFinalActions.Add(_Target, EFinalAction.PopBubbleAndCollect);
            } else {
                _OutFinalActions.Add(_Target, EFinalAction.Collect);
            }
        }
        /// <summary>
        /// The first simple effect in a resolution creates the PowerUp output trigger and uses its
        /// first link. Later ones append a link of their own, so power-ups firing together share
        /// one output trigger.
        /// </summary>
        private static void SetupSimpleTrigger(TriggerContext _Context, Block _Target, List<BlockSpace> matches) {
            var blocks = new List<Block>();
            blocks.AddRange(matches.ToBlocks());
            RearrangeMatches(blocks);

            TriggerChainLink link;
            if (_Context.OutputTrigger == null) {
                _Context.OutputTrigger = new TriggerContext(ETriggerContext.PowerUp, blocks);
                link = _Context.OutputTrigger.chainLinks[0];
            } else {
                link = _Context.OutputTrigger.AddChainLink(blocks);
            }
            
            link.SetSource(_Target.BlockType, _Target.Space);

            // Mice and dynamite always get their finalizer. A yarnball gets NormalYarnFinalizer
            // only when it matched at least one space; otherwise the link's finalizer is left as
            // it was.
            switch (_Target.BlockType) {
                case BlockType.Mouse:
                case BlockType.MouseVertical:
					
					link.Finalizer = MonoBehaviourSingleton<FXDatabase>.Instance.MouseFinalizer;
                    break;
                case BlockType.Dynamite:
					link.Finalizer = MonoBehaviourSingleton<FXDatabase>.Instance.DynamiteFinalizer;
                    break;
            }
				
			if (_Target.BlockType >= BlockType.YarnBall_Yellow && _Target.BlockType <= BlockType.YarnBall_Orange && matches.Count > 0) {
				link.Finalizer = MonoBehaviourSingleton<FXDatabase>.Instance.NormalYarnFinalizer;
            }
        }
        /// <summary>
        /// Moves every yarnball block to the end of the list in place and does not keep the order
        /// within either group. j scans forward; on a yarnball at j, i scans back for a
        /// non-yarnball to swap with. For example, [Y, A, Y, B] becomes [B, A, Y, Y] by swapping
        /// positions 0 and 3. An empty list skips the loop because i starts at -1.
        /// </summary>
        private static void RearrangeMatches(List<Block> _Matches) {
            for (int i = _Matches.Count - 1, j = 0; j <= i; ++j) {
				if (_Matches[j].BlockType >= BlockType.YarnBall_Yellow && _Matches[j].BlockType <= BlockType.YarnBall_Orange) {
                    for (;i > j; --i) {
						if (!(_Matches[i].BlockType >= BlockType.YarnBall_Yellow && _Matches[i].BlockType <= BlockType.YarnBall_Orange)) {
                            Block tmp = _Matches[j];
                            _Matches[j] = _Matches[i];
                            _Matches[i] = tmp;
                            // Position i now holds a yarnball, so the next backward scan starts
                            // below it.
                            --i;
                            break;
                        }
                    }
                }
            }
        }
    }
}
