/*
 * Makes a unit blow itself up with one queued step: the damage process run from the owner, an
 * explosion effect at its position, and a single camera shake, all started together in a parallel
 * group.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using Wade;

public class SelfExplosionTask : LinkListTask
{
	protected GameObject m_owner = null;
	protected DamageProcess m_process = null;
	
	public SelfExplosionTask(GameObject owner, DamageProcess damageProcess)
		: base(owner.GetComponent<BattleUnitControl>())
	{
		m_process = damageProcess;
		
		m_owner = owner;

	    // Add start flow to main task list
        this.addTask(this.onEnterFlow());
	}
	
	protected IEnumerator onEnterFlow()
	{	
		BattleUnitControl attackerControl = m_owner.GetComponent<BattleUnitControl>();

        EvbeDor.Task effectTask = new EffectTask(m_owner,
            Service.Get<EffectAssetService>().explosionPrefab, m_owner.transform.position);

		ParallelTasks mainTask = new ParallelTasks(m_monoClass);
		// The damage process comes from the caller, and its task is generated for the owner.
		mainTask.addTask(m_process.generateTask(m_owner));
        mainTask.addTask(effectTask);
        mainTask.addTask(Service.Get<BattleService>().cameraVibrationControl.generateSingleVibrationTask());

		this.addTask(mainTask);
		
		yield return null;
	}
}
