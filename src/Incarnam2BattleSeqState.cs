/*
 * Drives a scripted battle tutorial that takes the player through a three-tap element combo, then
 * a reverse combo, then the element-correlation window, and then waits for the battle result.
 * Progress is a current action ID. Coroutines stored in m_actionTaskDict show instructions and
 * arrow prompts, then spin each frame until the ID changes. The ID is mostly advanced by
 * onActionFin, which is subscribed to click and popup events. Each avatar tap records its button
 * and element, and the next avatar to point at is the first unused slot whose element can extend a
 * combo from the combo master table. assignMainUIHandler must run before any task, because it
 * builds the task table and supplies the handlers every step reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class Incarnam2BattleSeqState : TutorialSeqState
{
	/// <summary>
	/// Steps of the tutorial. Their int values are the keys of m_actionTaskDict and the IDs passed
	/// to setAction, so renumbering changes which task a step finds.
	/// </summary>
	public enum ActionID : int {
		ExplainCombo = 0,
		ExplainReverseCombo = 1,
		IndicateCombo1 = 2, // tap left avatar
		IndicateCombo2 = 3, // tap left avatar
		IndicateCombo3 = 4, // tap left avatar
		IndicateReverseCombo1 = 5, // tap right avatar
		IndicateReverseCombo2 = 6, // tap right avatar
		IndicateReverseCombo3 = 7, // tap right avatar

		IndicateElementCorrelation = 8, // press correlation
		IndicateCloseElementCorrelation = 9,// press close button

		ExplainIncarnam2 = 10,
		Transition = 11,

		DoNothing = 12,
	}

	private BattleMenuHandler										m_battleMenuHandler					= null;
	private PVEControl												m_battlePveControl					= null;
	private GameObject												m_battleManager						= null;
	/// <summary>
	/// Filled from the scene by DoExplainIncarnam_2 or DoExplainElementCorrelation.
	/// </summary>
	private	BattleMainMenuLayerHandler 								m_battleMainMenuLayer				= null;

	/// <summary>
	/// Avatar buttons already tapped in the current combo. PreComboIndicate skips them, and
	/// DoCompleteCombo ignores a repeat tap on one. The list is cleared on entering the state and
	/// when the reverse combo starts.
	/// </summary>
	private List<PlayerAvatarPushButtonHandler> 					m_comboBtnList						= null;
	/// <summary>
	/// Elements of the tapped avatars, in tap order. Its Count picks which combo slot
	/// IsValidElementForCombo checks next.
	/// </summary>
	private List<ELEMENT_TYPE>										m_selectedComboElementTypeList		= null;
	/// <summary>
	/// Counts DoTransition runs that follow IndicateCombo3 on wave 2. It is reset on entering the
	/// state.
	/// </summary>
	private int														m_transitionCounter					= 0;

	public Incarnam2BattleSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) 
	: base(tutorialState, id, FSM)
	{
	}

	/// <summary>
	/// Parks the state on DoNothing so getTutorialTask returns null, raises the assign events, and
	/// starts with empty combo lists. The first real step, ExplainCombo, is set later in
	/// assignMainUIHandler.
	/// </summary>
	override public void onEnterState()
	{
        base.onEnterState();
		setAction( (int)ActionID.DoNothing );

		onAssignAction.InvokeEvent();
		onAssignUIHandler.InvokeEvent();

		m_transitionCounter = 0;

		m_selectedComboElementTypeList = new List<ELEMENT_TYPE>();
		m_comboBtnList = new List<PlayerAvatarPushButtonHandler>();
	}

	/// <summary>
	/// Removes one subscription of onActionFin from each event this state may attach it to.
	/// </summary>
	override public void onExitState()
	{
        StoryTellingHandler.OnStoryTellingIsFin -= new GalnovoAction(this.onActionFin);
        ProjectCollisionBox.OnPressed -= new GalnovoAction(this.onActionFin);			// Close correlation popup
		ProjectCollisionBox.OnClicked -= new GalnovoAction(this.onActionFin);			// Arrow indication
        SceneService.OnPostSceneLoaded -= new GalnovoAction(this.onActionFin);
	}

	override public void EndState()
	{
	}

	/// <summary>
	/// Expects at least three entries, in the order BattleMenuHandler, PVEControl, battle manager
	/// GameObject; an entry of another type becomes null through as. The method then rebuilds the
	/// task table and makes ExplainCombo the current step. IndicateCombo1, IndicateCombo2 and the
	/// three reverse steps get no entry, so the previous step's coroutine starts theirs.
	/// </summary>
	override public void assignMainUIHandler(object[] mainUiHandlers)
	{
		m_battleMenuHandler 	= mainUiHandlers[0] as BattleMenuHandler;
		m_battlePveControl 		= mainUiHandlers[1] as PVEControl;
		m_battleManager 		= mainUiHandlers[2] as GameObject;

		m_actionTaskDict.Clear();

        setAction( (int)ActionID.ExplainCombo );

		m_actionTaskDict.Add( (int)ActionID.Transition, Task.Create(DoTransition(), false) );
		m_actionTaskDict.Add( (int)ActionID.ExplainIncarnam2, Task.Create(DoExplainIncarnam_2(), false) );
		m_actionTaskDict.Add( (int)ActionID.ExplainCombo, Task.Create(DoExplainCombo(), false) );
		m_actionTaskDict.Add( (int)ActionID.ExplainReverseCombo, Task.Create(DoExplainReverseCombo(), false) );
		m_actionTaskDict.Add( (int)ActionID.IndicateElementCorrelation, Task.Create(DoExplainElementCorrelation(), false) );
		m_actionTaskDict.Add( (int)ActionID.IndicateCloseElementCorrelation, Task.Create(DoCloseElementCorrelationPopup(), false) );
		m_actionTaskDict.Add( (int)ActionID.IndicateCombo3, Task.Create(DoIndicateCombo3(), false) );
	}

	/// <summary>
	/// Returns the stored task for the current step, or null for DoNothing or for any step with no
	/// entry.
	/// </summary>
	override public Task getTutorialTask()
	{
        if( getCurrentActionID == (int)ActionID.DoNothing ) {
		    return null;
        }

		Task task = null;
		if ( m_actionTaskDict.ContainsKey( getCurrentActionID ) ) {
			task = m_actionTaskDict[ getCurrentActionID ];
		}

		return task;
	}

	override public Task getBattleActionTask()
	{
		// Only these three actions hand a task to the battle; any other action returns null.
		switch( (ActionID)getCurrentActionID ) {
			case ActionID.ExplainReverseCombo:
			case ActionID.IndicateCombo3:
			case ActionID.IndicateElementCorrelation:
				// All three keys are added in assignMainUIHandler, so the indexer finds them once
				// that has run.
				return m_actionTaskDict[ getCurrentActionID ];
		}
		return null;
	}

	/// <summary>
	/// Runs before each step change. If any handler is on OnClicked, the arrow prompt is removed
	/// and onActionFin is unsubscribed from OnClicked and OnStoryTellingIsFin. The five listed
	/// steps pass false when destroying the arrow layer; every other step uses the call without an
	/// argument.
	/// </summary>
	private void CleanUpPreviousAction(ActionID currentID) {
		// Dump the previous action trigger
		if( ProjectCollisionBox.OnClicked != null && ProjectCollisionBox.OnClicked.GetInvocationList().Length >= 1 ) {
			switch( currentID ) {
				case ActionID.IndicateCombo1:
				case ActionID.IndicateCombo2:
				case ActionID.IndicateReverseCombo1:
				case ActionID.IndicateReverseCombo2:
				case ActionID.IndicateElementCorrelation:
					Service.Get<PopupService>().DestroyTutorialArrowLayer(false);
					break;

				default:
					Service.Get<PopupService>().DestroyTutorialArrowLayer();
					break;
			}

			ProjectCollisionBox.OnClicked -= new GalnovoAction(this.onActionFin);
		}

		if( StoryTellingHandler.OnStoryTellingIsFin != null && StoryTellingHandler.OnStoryTellingIsFin.GetInvocationList().Length >= 1	) {
			StoryTellingHandler.OnStoryTellingIsFin -= new GalnovoAction(this.onActionFin);
		}
	}

	/// <summary>
	/// Shared handler for avatar taps, the correlation button and the popup closing. It clears the
	/// previous prompt, then picks the next step from the current one. Tap steps advance through
	/// DoCompleteCombo and need param[0] to be the tapped avatar GameObject; a tap that cannot be
	/// matched to a unit leaves the step unchanged.
	/// </summary>
	override protected void onActionFin(object[] param)
	{
		CleanUpPreviousAction( (ActionID)getCurrentActionID );

		switch ( (ActionID)getCurrentActionID ) {
			case ActionID.ExplainCombo: {
				setAction( (int)ActionID.IndicateCombo1 );
				break;
			}

			case ActionID.ExplainReverseCombo: {
				setAction( (int)ActionID.IndicateReverseCombo1 );
				break;
			}

			case ActionID.IndicateCombo1: {
				DoCompleteCombo( param, (int)ActionID.IndicateCombo2 );
				break;
			}

			case ActionID.IndicateCombo2: {
				DoCompleteCombo( param, (int)ActionID.IndicateCombo3 );
				break;
			}

			// On wave 2 the third tap leads to the reverse combo; on any other wave it leads to
			// Transition.
			case ActionID.IndicateCombo3:
				if (m_battlePveControl.GetCurrentWave() == 2)
				{
					DoCompleteCombo(param, (int)ActionID.ExplainReverseCombo);
				}
				else
				{
					DoCompleteCombo( param, (int)ActionID.Transition );
				}
				break;

			case ActionID.IndicateReverseCombo1: {
				DoCompleteCombo( param, (int)ActionID.IndicateReverseCombo2 );
				break;
			}

			case ActionID.IndicateReverseCombo2: {
				DoCompleteCombo( param, (int)ActionID.IndicateReverseCombo3 ); 

				// Clears the boss-wave flag that DoIndicateCombo1 raises on wave 2.
				Service.Get<TutorialService>().Incarnam2BossWave = false;
				break;
			}

			case ActionID.IndicateReverseCombo3:
				DoCompleteCombo( param, (int)ActionID.IndicateElementCorrelation );
				break;

			case ActionID.IndicateElementCorrelation: {
				setAction( (int)ActionID.IndicateCloseElementCorrelation );
				// Starts DoCloseElementCorrelationPopup directly; it waits for the correlation
				// popup and routes its closing back to this handler.
				Service.Get<TutorialService>().StartTask(DoCloseElementCorrelationPopup());
				break;
			}

			case ActionID.IndicateCloseElementCorrelation: {
				/// Wait battle result
				setAction( (int)ActionID.DoNothing );
				DoWaitTillBattleSceneFinished();
				break;
			}

			case ActionID.DoNothing: {
				// EndState has an empty body in this class.
				EndState();
				break;
			}
		}
	}

	/// <summary>
	/// Sets every player unit's MP through ForceSetMP(0.01f). When the previous step was
	/// IndicateCombo3 on wave 2, the first run only increments the counter, and the second also
	/// runs the reverse-combo explanation to completion and returns without re-registering. In
	/// every other run it replaces the Transition entry with a new DoTransition iterator, because
	/// the one just used has been consumed. Example: counter 0 becomes 1 and a fresh task is
	/// stored; counter 1 becomes 2 and DoExplainReverseCombo runs instead.
	/// </summary>
	private IEnumerator DoTransition() {
		ForceSetMP(0.01f);

		switch ( (ActionID)getPrevActionID ) {
			case ActionID.IndicateCombo3:
				if (m_battlePveControl.GetCurrentWave() == 2)
				{
					if (m_transitionCounter == 0)
					{
						m_transitionCounter++;
					}
					else if (m_transitionCounter == 1)
					{
						m_transitionCounter++;
						yield return Service.Get<TutorialService>().StartTask(DoExplainReverseCombo()).UntilDone;
						yield break;
					}
				}
				break;
			case ActionID.ExplainIncarnam2:
			default:
            break;
		}

		m_actionTaskDict.Remove( (int)ActionID.Transition );
		m_actionTaskDict.Add( (int)ActionID.Transition, Task.Create(DoTransition(), false) );

		yield return null;
	}

	/// <summary>
	/// Maps a tapped avatar to its unit's element. It searches formation slots 5 down to 0 for the
	/// button equal to param[0], then finds the player unit with that formationIndex. On a match it
	/// appends the element and sets nextActionID. The button is recorded before the search, so a
	/// tap whose slot has no unit is still marked used while the step stays put.
	/// </summary>
	private void DoCompleteCombo( object[] param, int nextActionID ) {
		GameObject btnAvatar = param[0] as GameObject;
		PlayerUnitData playerData = null;

		ELEMENT_TYPE selectedElementType = ELEMENT_TYPE.NONE;
		
		if( !m_comboBtnList.Contains(btnAvatar.GetComponent<PlayerAvatarPushButtonHandler>()) ) {
			m_comboBtnList.Add(btnAvatar.GetComponent<PlayerAvatarPushButtonHandler>());

			for( int i = 5; i >= 0; --i ) {
				// selectedElementType stays NONE only until the first match, so no later slot is
				// matched after the inner break.
				if( selectedElementType == ELEMENT_TYPE.NONE && m_battleMenuHandler.getPlayerAvatarButton( i ) == btnAvatar ) {
					foreach( GameObject unitData in m_battleManager.GetComponent<PVEUnitHandler>().getUnitList( UNIT_SIDE.PLAYER ) ) {
						if( unitData != null ) {
							playerData = unitData.GetComponent<PlayerUnitData>();
							if( playerData.formationIndex == i ) {
								selectedElementType = playerData.elementType;

								m_selectedComboElementTypeList.Add(selectedElementType);

								setAction( nextActionID );
								break;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows the first instruction box and arrow, waits for onActionFin to move off ExplainCombo,
	/// then runs the IndicateCombo1 chain to its end. This tap is not passed to DoCompleteCombo, so
	/// no element is recorded and the next step points at the same avatar again.
	/// </summary>
	private IEnumerator DoExplainCombo() {
		///Tap avatar 1 Y
		Service.Get<PopupService>().ShowTutorialInstructionBox("INSTRUCTION_TEXT_0005", true);

		PreComboIndicate(false);

		while( getCurrentActionID == (int)ActionID.ExplainCombo ) {
			yield return null;
		}

		yield return Service.Get<TutorialService>().StartTask(DoIndicateCombo1()).UntilDone;
	}

	/// <summary>
	/// Empties both combo lists so the reverse combo is validated from its first element, then
	/// moves straight to IndicateReverseCombo1.
	/// </summary>
	private IEnumerator DoExplainReverseCombo() {
		m_selectedComboElementTypeList.Clear();
		m_comboBtnList.Clear();

		setAction( (int)ActionID.IndicateReverseCombo1 );

		yield return Service.Get<TutorialService>().StartTask(DoIndicateReverseCombo1()).UntilDone;
	}

	/// <summary>
	/// On wave 2 only the boss-wave flag is raised and no instruction box is shown. Each forward
	/// step points at the next eligible avatar, waits for its tap, then starts the following step's
	/// coroutine.
	/// </summary>
	private IEnumerator DoIndicateCombo1() {
		bool isBossWave = (m_battlePveControl.GetCurrentWave() == 2);	

		if( isBossWave ) {
			Service.Get<TutorialService>().Incarnam2BossWave = true;	
		}
		else {
			Service.Get<PopupService>().ShowTutorialInstructionBox("INSTRUCTION_TEXT_0005", true);
		}

		PreComboIndicate(false);

		while( getCurrentActionID == (int)ActionID.IndicateCombo1 ) {
			yield return null;
		}

		yield return Service.Get<TutorialService>().StartTask(DoIndicateCombo2()).UntilDone;
    }

	private IEnumerator DoIndicateCombo2() {
		PreComboIndicate(false);

		while( getCurrentActionID == (int)ActionID.IndicateCombo2 ) {
			yield return null;
		}

		yield return Service.Get<TutorialService>().StartTask(DoIndicateCombo3()).UntilDone;
	}

	/// <summary>
	/// Ends without chaining; onActionFin chooses the follow-up, reverse combo or Transition, when
	/// this step's tap lands.
	/// </summary>
	private IEnumerator DoIndicateCombo3() {
		PreComboIndicate(false);

		while( getCurrentActionID == (int)ActionID.IndicateCombo3 ) {
			yield return null;
		}
	}

	/// <summary>
	/// Assumes the battle main menu and its chain-window trigger button already exist in the scene.
	/// It points an arrow at that button and subscribes onActionFin, so a click moves the step to
	/// IndicateCloseElementCorrelation.
	/// </summary>
	private IEnumerator DoExplainElementCorrelation() {
		///Tap matching avatar to guide
		m_battleMainMenuLayer = UnityEngine.Object.FindObjectOfType<BattleMainMenuLayerHandler>();
		BattleMenuMainLayerHandler battleMenuMainLayerHandler = m_battleMainMenuLayer.transform.Find("BattleMenuMainLayer").GetComponent<BattleMenuMainLayerHandler>();

		GameObject _chainButton			= battleMenuMainLayerHandler.transform.Find(UIHelper.FindPath( "BattleMenuMainLayer", "GRP_ChainWindowTrigger", "GRP_ChainWindowTriggerButton")).gameObject;
		ArrowDirection _arrowDirection	= ArrowDirection.DEFAULT;

		Service.Get<PopupService>().ShowTutorialArrowLayer(_chainButton, _arrowDirection);
		ProjectCollisionBox.OnClicked += new GalnovoAction(this.onActionFin);

		yield return null;
	}

	private IEnumerator DoCloseElementCorrelationPopup() {
		/// Validate correlation view pop up
		ComboSettingsPopupHandler comboSettingsPopupHandler = null;
		// Polls once per frame until a ComboSettingsPopupHandler appears.
		while((comboSettingsPopupHandler = UnityEngine.Object.FindObjectOfType<ComboSettingsPopupHandler>()) == null) {
			yield return null;
		}
		
		// The popup's closing ends the step.
		comboSettingsPopupHandler.SetModalStanceOut((action) => {
			// onActionFin receives null because the IndicateCloseElementCorrelation branch does
			// not read param.
			onActionFin(null);
		});
	}

	/// <summary>
	/// Finds the next avatar to tap. It scans slots 0 to 5, or 5 down to 0 for the reverse combo,
	/// skips buttons already used, and stops at the first slot whose unit has an element that can
	/// extend the combo. That unit's MP is set to 0, an arrow is shown on its button, and
	/// onActionFin is subscribed to clicks. If no slot qualifies, no arrow appears and nothing is
	/// subscribed. Example: in a forward scan where slot 0 is used and slot 1's element is not
	/// allowed next, an allowed slot 2 gets the arrow.
	/// </summary>
	private void PreComboIndicate(bool isReverseSequence) {
		PlayerAvatarPushButtonHandler btnPlayerAvatar 	= null;
		PlayerUnitData playerData 						= null;
		bool shouldBreak 								= false;

		if( !isReverseSequence ) {
			for( int i = 0; i <= 5; ++i ) {
				btnPlayerAvatar = m_battleMenuHandler.getPlayerAvatarPushButtonHandler(i);
				if( m_comboBtnList.Contains(btnPlayerAvatar) ) {
					continue;
				}
				else {
					foreach( GameObject unitData in m_battleManager.GetComponent<PVEUnitHandler>().getUnitList( UNIT_SIDE.PLAYER ) ) {
						if( unitData != null ) {
							playerData = unitData.GetComponent<PlayerUnitData>();
							if( playerData.formationIndex == i && IsValidElementForCombo(playerData.elementType) ) {
								playerData.setMP(0.0f);
								shouldBreak = true;
								break;
							}
						}
					}
				}

				// shouldBreak records the inner match, so the outer loop stops at this slot.
				if( shouldBreak ) {
					Service.Get<PopupService>().ShowTutorialArrowLayer(btnPlayerAvatar.gameObject);

					ProjectCollisionBox.OnClicked += new GalnovoAction(this.onActionFin);
					break;
				}
			}
		}
		else {
			// Same search as the forward branch, from slot 5 down to slot 0.
			for( int i = 5; i >= 0; --i ) {
				btnPlayerAvatar = m_battleMenuHandler.getPlayerAvatarPushButtonHandler(i);
                if (m_comboBtnList.Contains(btnPlayerAvatar)) {
                    continue;
                }
                else {
                    foreach (GameObject unitData in m_battleManager.GetComponent<PVEUnitHandler>().getUnitList(UNIT_SIDE.PLAYER)) {
                        if (unitData != null) {
                            playerData = unitData.GetComponent<PlayerUnitData>();
                            if (playerData.formationIndex == i && IsValidElementForCombo(playerData.elementType)) {
                                playerData.setMP(0.0f);
                                shouldBreak = true;
                                break;
                            }
                        }
                    }
                }

				if( shouldBreak ) {
					Service.Get<PopupService>().ShowTutorialArrowLayer(btnPlayerAvatar.gameObject);

					ProjectCollisionBox.OnClicked += new GalnovoAction(this.onActionFin);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Sets MP to the given value on every player unit whose formationIndex is 0 to 5; units with
	/// other indices are left alone.
	/// </summary>
	private void ForceSetMP(float percentage) {
		for( int i = 5; i >= 0; --i ) {
			PlayerAvatarPushButtonHandler btnPlayerAvatar 	= m_battleMenuHandler.getPlayerAvatarPushButtonHandler(i);
			foreach( GameObject unitData in m_battleManager.GetComponent<PVEUnitHandler>().getUnitList( UNIT_SIDE.PLAYER ) ) {
				if( unitData != null ) {
					PlayerUnitData playerData = unitData.GetComponent<PlayerUnitData>();
					if( playerData.formationIndex == i ) {
						playerData.setMP(percentage);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// On wave 2 it shows the reverse-combo instruction box; otherwise the arrow alone guides the
	/// tap. Like the forward chain, each reverse step waits for its tap, then starts the next.
	/// </summary>
	private IEnumerator DoIndicateReverseCombo1()
	{
		bool isBossWave = (m_battlePveControl.GetCurrentWave() == 2);	

		if( isBossWave ) {
			Service.Get<PopupService>().ShowTutorialInstructionBox("INSTRUCTION_TEXT_0006", true);
		}
		
		PreComboIndicate(true);

		while( getCurrentActionID == (int)ActionID.IndicateReverseCombo1 )
		{
			yield return null;
		}

		yield return Service.Get<TutorialService>().StartTask(DoIndicateReverseCombo2()).UntilDone;
	}

	private IEnumerator DoIndicateReverseCombo2() {
		PreComboIndicate(true);

		while( getCurrentActionID == (int)ActionID.IndicateReverseCombo2 )
		{
			yield return null;
		}

		yield return Service.Get<TutorialService>().StartTask(DoIndicateReverseCombo3()).UntilDone;
	}

	/// <summary>
	/// Ends without chaining; the third reverse tap makes onActionFin move to
	/// IndicateElementCorrelation, whose task is stored in the table.
	/// </summary>
	private IEnumerator DoIndicateReverseCombo3() {
		PreComboIndicate(true);

		while( getCurrentActionID == (int)ActionID.IndicateReverseCombo3 )
		{
			yield return null;
		}
	}

	/// <summary>
	/// Waits one frame, shows the intro box, and waits until the step changes. It then polls each
	/// frame until the battle main menu is present, and starts DoExplainCombo without waiting for
	/// it.
	/// </summary>
	private IEnumerator DoExplainIncarnam_2() {
        yield return null;
        Service.Get<PopupService>().ShowTutorialInstructionBox( "TUTORIAL_INCARNAM_2_COMBO_SENTENCE_IN_UNIVERSE_0000", true, true);

		while( getCurrentActionID == (int)ActionID.ExplainIncarnam2 ) {
			yield return null;
		}

		while( m_battleMainMenuLayer == null ) {
			m_battleMainMenuLayer = UnityEngine.Object.FindObjectOfType<BattleMainMenuLayerHandler>();
			yield return null;
		}

		Service.Get<TutorialService>().StartTask(DoExplainCombo());
	}

	private IEnumerator CheckHeroicRushOrCombo() {
		while( true ) {
			yield return null;
		}
	}

	/// <summary>
	/// If no battle reward handler is in the scene yet, it starts a wait coroutine whose callback
	/// repeats this check; once the handler is found, EndState is called.
	/// </summary>
	private void DoWaitTillBattleSceneFinished() {
		BattleRewardSceneNewHandler battleResult = GameObject.FindObjectOfType<BattleRewardSceneNewHandler>();
		if ( battleResult == null ) {
			Service.Get<TutorialService>().StartCoroutine(DoWaitTillFindSelectedType<BattleRewardSceneNewHandler>((action) => {
				DoWaitTillBattleSceneFinished();
			}));
		} 
		else {
			EndState();
		}
	}

	/// <summary>
	/// Tells whether elem can be the next element of some combo in the combo_master_list table,
	/// given the elements already chosen. With none chosen it must match ComboElement1. With one
	/// chosen, ComboElement1 must equal that element and ComboElement2 must equal elem. With two
	/// chosen, both must match and ComboElement3 must equal elem. Three or more chosen, or a
	/// missing table, gives false. Example: chosen [A] and elem B give true if any entry has
	/// ComboElement1 A and ComboElement2 B.
	/// </summary>
	private bool IsValidElementForCombo( ELEMENT_TYPE elem ) {
		MetaTable<MComboData> table = (MetaTable<MComboData>)GameUtility.GetMetaManager().GetMetaTable("combo_master_list");
		if (table != null && table.data != null)
		{
			foreach( KeyValuePair<string, MComboData> kvp in table.data) {
				MComboData data = kvp.Value;

				if( m_selectedComboElementTypeList.Count < 1 ) {
					if( data.ComboElement1 == elem ) {
						return true;
					}
				}
				else if( m_selectedComboElementTypeList.Count < 2 ) {
					if( data.ComboElement1 == m_selectedComboElementTypeList[0] && data.ComboElement2 == elem ) {
						return true;
					}
				}
				else if( m_selectedComboElementTypeList.Count < 3 ) {
					if( data.ComboElement1 == m_selectedComboElementTypeList[0] && data.ComboElement2 == m_selectedComboElementTypeList[1] && data.ComboElement3 == elem ) {
						return true;
					}
				}
			}
		}

		return false;
	}
}
