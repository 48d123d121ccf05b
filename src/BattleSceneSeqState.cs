/*
 * Battle scene tutorial step: entry raises the shared onAssignAction event with no arguments, exit
 * resets the action, and EndState moves the FSM to state 0.
 */
using UnityEngine;
using UnityExtensions;
using EvbeDor;

public class BattleSceneSeqState : TutorialSeqState
{
	public  BattleSceneSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM) : base(tutorialState, id, FSM)
	{
     
	}
	
	public enum ActionID
	{
		ArrowNormalAttack,             
		CloseArrow,
		Wave1,
		wave2,
		wave3,
		DoNothing,

	}
	
	public override void  onEnterState ()
	{
        base.onEnterState();
		TutorialSeqState.onAssignAction.InvokeEvent(new object[0]);
		
	}
	
	public override void  onExitState ()
	{
		base.onExitState();

		// DoNothing is 5 in this enum, not 0.
		setAction((int)ActionID.DoNothing);
	}

	public override void EndState ()
	{
		m_FSM.ChangeState(0);
	}
}
