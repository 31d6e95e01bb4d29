/*
 * Runs one cascade of block triggers in two phases. TryExecute walks every chain link's blocks,
 * lets each block's TryTrigger fill that link's final-action dictionary, marks affected blocks as
 * triggered, and pushes deferred blocks into OutputTrigger. FinalizeTrigger then starts each
 * link's Execute, which either runs a custom Finalizer while holding the lock count or applies
 * FinalizeBlock to every stored action. FinalizeTrigger then waits until all locks are released.
 */
namespace OBTETEC
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class TriggerContext
	{
		bool debug = false;
		public List<List<Block>> TriggeredIn { get; private set; }
		public ETriggerContext Context;
		public List<BlockSpace> NormalMatchesPosition;
		public CollectGoal MatchColor;

		public TriggerContext OutputTrigger { get; set; }
		public int MatchCount = 1;

		public List<TriggerChainLink> chainLinks;
		/// <summary>
		/// Each constructor starts the context with exactly one chain link holding the given
		/// blocks. A single block becomes a one-element list, and the block-only form uses
		/// PlayerTap.
		/// </summary>
		public TriggerContext(ETriggerContext _Context, List<Block> _TriggerredIn)
		{
			Context         = _Context;

			AddChainLink(_TriggerredIn);
		}
		public TriggerContext(ETriggerContext _Context, Block _TriggerredIn) : this(_Context, new List<Block>() { _TriggerredIn })
		{
		}
		public TriggerContext(Block _TriggerredIn) : this(ETriggerContext.PlayerTap, _TriggerredIn)
		{
		}

		/// <summary>
		/// Counts custom finalizers still running; FinalizeTrigger waits for it to return to zero,
		/// so every Lock needs a matching Unlock.
		/// </summary>
		int lockCount = 0;
		public void Lock()		{ lockCount++; }
		public void Unlock()	{ lockCount--; }

		public bool TryExecute()
		{
			bool b_ReturnValue = false;
			if (chainLinks == null)
				return false;
            
			// Both flags persist across all links of this call, and whichever kind triggers first,
			// basic or power-up, wins; blocks of the other kind are deferred. Under PowerUp, a
			// basic block B followed by a PowerupHorizontal P triggers B and defers P, while P
			// followed by B triggers P and defers B. In any other context no block takes the
			// power-up branch, so nothing is deferred.
			bool bCanTriggerBasicBlocks = false;
			bool bCanTriggerPowerUps    = false;
			if (debug)
				UnityEngine.Debug.Log(" > executing " + Context.ToString());

			List<Block> lForgottenPowerupTrigger = new List<Block>();
			foreach (var data in chainLinks)
			{
				Dictionary<Block, EFinalAction> dic_FinalActions = new Dictionary<Block, EFinalAction>();

				foreach (var b in data.unprocessedBlocks)
				{
					// Already-marked blocks are skipped, so a block reached through several links
					// acts once unless it allows repeats.
					if (b == null || b.AlreadyTriggered)
						continue;

					//Combustion powerups are only triggered if there are no basic blocks to trigger	
					if (Context == ETriggerContext.PowerUp && (b.BlockType >= BlockType.PowerupHorizontal && b.BlockType <= BlockType.StarPower)) 
					{
						// Any type whose value lies between PowerupHorizontal and StarPower counts
						// as a power-up here.
						if (bCanTriggerBasicBlocks)
						{
							lForgottenPowerupTrigger.Add(b);
							continue;
						}
						else
						{
							bCanTriggerPowerUps = true;
						}
					}
					else
					{
						// The basic flag is raised even when this block is then deferred, so later
						// power-ups in this call are deferred too.
						bCanTriggerBasicBlocks = true;
						if (bCanTriggerPowerUps)
						{
							lForgottenPowerupTrigger.Add(b);
							continue;
						}
					}

					if (b.TryTrigger(this, dic_FinalActions))
					{
						b_ReturnValue |= true;

						// Marks every key added to this link's dictionary so far, not only b,
						// unless that block may be triggered repeatedly.
						foreach (var kvp in dic_FinalActions)
						{
							if(!kvp.Key.CanBeTriggeredMultipleTime())
							    kvp.Key.AlreadyTriggered = true;
						}
					}
				}

				// The dictionary is stored even when empty, so after TryExecute the non-finalizer
				// path of Execute always has a collection to iterate.
				data.SetFinalActions(dic_FinalActions);
			}

			//Add the tigger that should not be forgoten
			if (lForgottenPowerupTrigger.Count > 0)
			{
				// Deferred blocks run in a later PowerUp context, either created here or appended
				// as a new link to an existing one.
				if (OutputTrigger == null)
				{
					OutputTrigger = new TriggerContext(ETriggerContext.PowerUp, lForgottenPowerupTrigger);
				}
				else
				{
					OutputTrigger.AddChainLink(lForgottenPowerupTrigger);
				}
			}

			return b_ReturnValue;
		}

		public IEnumerator FinalizeTrigger()
		{
			foreach (var link in chainLinks)
			{
				if (debug)
					UnityEngine.Debug.Log(" ===> chainlink ");
				// Links start without waiting. A link without a Finalizer completes inside
				// StartCoroutine. One with a Finalizer has already called Lock before
				// StartCoroutine returns, since Unity runs a coroutine up to its first yield
				// immediately, so the lock check below sees it.
				LevelManager.Instance.StartCoroutine(link.Execute());
			}

			if (lockCount > 0)
			{
				yield return new WaitWhile(()=>lockCount>0);
			}
		}
		
		public TriggerChainLink AddChainLink(List<Block> inputBlocks)
		{
			if (chainLinks == null)
				chainLinks = new List<TriggerChainLink>();
			var link = new TriggerChainLink(this, inputBlocks);
			chainLinks.Add(link);
			return link;
		}
	}

	public class TriggerChainLink
	{
		static bool           m_Debug = false;
		public TriggerContext context;
		public BlockType      initiatorType;
		public BlockSpace     initiatorSpace;
		public List<Block>    unprocessedBlocks;

		public Dictionary<Block, EFinalAction> finalActions;                                    // The next trigger context has the possiblity to set a custom finalizer
		public System.Func<TriggerChainLink, IEnumerator> Finalizer;

		public TriggerChainLink(TriggerContext _Context, List<Block> _InputBlocks)
		{
			context = _Context;
			unprocessedBlocks = _InputBlocks;
		}

		public void SetSource(BlockType _InitiatorType = BlockType.Empty, BlockSpace _InitiatorSpace = null)
		{
			initiatorType = _InitiatorType;
			initiatorSpace = _InitiatorSpace;
		}

		public void SetFinalActions(Dictionary<Block, EFinalAction> _FinalActions)
		{
			finalActions = _FinalActions;
		}

		public IEnumerator Execute()
		{
			//Uses the new coroutine system
			if (Finalizer != null)
			{
				// Locking before the wait and unlocking after it keeps FinalizeTrigger waiting
				// until this finalizer ends.
				context.Lock();
				yield return LevelManager.Instance.StartCoroutine(Finalizer(this));
				context.Unlock();
			}
			//Uses the old system
			else
			{
				// finalActions is set only by SetFinalActions, so this path needs TryExecute to
				// have run on the context first.
				foreach (var action in finalActions)
				{
					FinalizeBlock(action);
				}
			}
		}

		static public void FinalizeBlock(KeyValuePair<Block, EFinalAction> _Action)
		{
			if (m_Debug)
				UnityEngine.Debug.Log(" =======> " + _Action.Key.BlockType + " > " + _Action.Value);
			switch (_Action.Value)
			{
				case EFinalAction.Collect:
					{
						Collect(_Action);
					}
					break;
				case EFinalAction.UnCage:
					{
						Uncage(_Action);
					}
					break;
				case EFinalAction.UnCageAndCollect:
					{
						Uncage(_Action);
						Collect(_Action);
					}
					break;

				case EFinalAction.PopBubbleAndCollect:
					{
						PopBubble(_Action);
						Collect(_Action);
					}
					break;
				// Move, RemoveCharge and Active leave the block on the board and clear
				// AlreadyTriggered, so it can be triggered again.
				case EFinalAction.Move:
					{
						_Action.Key.Move();
						_Action.Key.AlreadyTriggered = false;
					}
					break;
				case EFinalAction.RemoveCharge:
					{
						_Action.Key.RemoveCharge();
						_Action.Key.AlreadyTriggered = false;
					}
					break;
                case EFinalAction.Active:
                    {
                        _Action.Key.Active();
                        _Action.Key.AlreadyTriggered = false;
                    }
                    break;
			}
		}

		static void PopBubble(KeyValuePair<Block, EFinalAction> action)
		{
			MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager.Play(SFX.bubble);
			MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.effectBubble, action.Key.transform.position);
			action.Key.LastKnowSpace.PopBubble();
		}

		static void Collect(KeyValuePair<Block, EFinalAction> action)
		{
			if (action.Key.shouldFinalizeItself)
				action.Key.FinalizeItself();
			action.Key.OnCollected();
			action.Key.Destroy();
		}

		static void Uncage(KeyValuePair<Block, EFinalAction> action)
		{
			if (action.Key.Effect == BlockEffect.Cage)
			{
				MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager.Play(SFX.cage);
				MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.effectCage, action.Key.transform.position);
			}
			else if (action.Key.Effect == BlockEffect.Pumpkin)
			{
				MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.pumpkinDestroy, action.Key.transform.position);
			}
			else if (action.Key.Effect == BlockEffect.Pumpkin1)
			{
				MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.pumpkinDestroy, action.Key.transform.position);
			}

			// The block stays on the board after losing its effect, so its triggered mark is
			// cleared for later triggers.
			action.Key.AlreadyTriggered = false;
			action.Key.UnCage();
		}

		static public void EraseInstant(Dictionary<Block, EFinalAction> pairs)
		{
			foreach (var action in pairs)
			{
				FinalizeBlock(action);
			}
		}

		static public IEnumerator EraseAround(BlockSpace space, Dictionary<Block, EFinalAction> pairs, float eraseSpeed, System.Func<KeyValuePair<Block, EFinalAction>, float, IEnumerator> finalizer = null)
		{
			// Each action is delayed by eraseSpeed times its grid distance from space. A block 3
			// columns and 4 rows away is 5 cells off, so with eraseSpeed 0.05 it finalizes after
			// 0.25 seconds.
			float maxDist = -1;
			Coroutine longestCoroutine = null;
			foreach (var action in pairs)
			{
				float distance = Vector2.Distance(new Vector2(action.Key.Space.Column, action.Key.Space.Row), new Vector2(space.Column, space.Row));
				Coroutine c;
				if (finalizer == null)
				{
					c = LevelManager.Instance.StartCoroutine(FinalizeAfter(action, eraseSpeed * distance));
				}
				else
				{
					c = LevelManager.Instance.StartCoroutine(finalizer(action, eraseSpeed * distance));
				}
				// The farthest block's coroutine, or the first one on ties, is awaited, so the
				// caller resumes after the last scheduled finalization. With no pairs, it yields
				// null for one frame.
				if (distance > maxDist || maxDist < 0)
				{
					maxDist = distance;
					longestCoroutine = c;
				}
			}
			yield return longestCoroutine;
		}

		static public IEnumerator EraseLeftBlocks(Dictionary<Block, EFinalAction> _Pairs, Transform _Target)
		{
			// Works on a copy, so finished entries can be removed without changing the caller's
			// dictionary.
			var pairs = _Pairs.ToDictionary(entry => entry.Key, entry => entry.Value);
			while (pairs.Count > 0)
			{
				foreach (var kvp in pairs.ToArray())
				{
					var pos = kvp.Key.transform.position;
					// Each frame, blocks whose x is left of the target's current x are finalized;
					// the loop ends once every block has been passed.
					if (pos.x < _Target.position.x)
					{
						FinalizeBlock(kvp);
						pairs.Remove(kvp.Key);
					}
				}
				yield return null;
			}
		}

		static public IEnumerator EraseUpperBlocks(Dictionary<Block, EFinalAction> _Pairs, Transform _Target)
		{
			var pairs = _Pairs.ToDictionary(entry => entry.Key, entry => entry.Value);
			while (pairs.Count > 0)
			{
				foreach (var kvp in pairs.ToArray())
				{
					var pos = kvp.Key.transform.position;
					if (pos.y > _Target.position.y)
					{
						FinalizeBlock(kvp);
						pairs.Remove(kvp.Key);
					}
				}
				yield return null;
			}
		}

		static public IEnumerator FinalizeAfter(KeyValuePair<Block, EFinalAction> pair, float delay)
		{
			yield return new WaitForSeconds(delay);
			// The block may have gone during the delay; a null reference skips finalization.
			if (pair.Key != null)
			{
				FinalizeBlock(pair);
			}
		}
	}
}
