/*
 * Holds a count of one evolution material, identified by itemId. The item is saved under "iId" as
 * a string and "amt", and its metadata is looked up lazily.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class EvolutionItem : StateObject
{
	public uint itemId;
	
	public int amount;
	
	public EvolutionItem ()
	{
	
	}
	
	public EvolutionItem (uint i_id)
	{
		itemId = i_id;
	}
	
	public override Dictionary<string, object> ToDict ()
	{
		var info = base.ToDict();
			
		info.Add("iId" , itemId.ToString ());
		info.Add("amt" , amount);
		
		return info;
	}
	
	public override void FromDict (DictionaryExtended info)
	{
		base.FromDict (info);
	
		// The id was written as a string, so it is parsed back to uint here.
		itemId = Convert.ToUInt32(info.Get<string>("iId"));
		amount = info.Get<int>("amt");
	}
	
	public MEvolutionMaterial getEvolutionMaterial()
	{
		// The metadata lookup runs once, and later calls reuse the cached _ref.
		if(_ref == null)
		{
			_ref = GameLoader.Instance.MetaDataManager.GetMetaObject( itemId, "evo_material_list");
		}
		return (MEvolutionMaterial)_ref;
	}
	
	public bool DeductAmount(int amt)
	{
		// Deducts only when enough remains: amount 5 with amt 7 returns false and leaves 5.
		if( amount >= amt )
		{
			amount -= amt;
			return true;
		}
		return false;
	}
	
	public bool AddAmount(int amt)
	{
		amount += amt;
		return true;
	}
	
	public override string GetFileName ()
	{
		return "EvolutionItem";
	}
}
