/*
 * Plain data holders for the gacha configuration and a string-keyed map of gachas.
 */
using System.Collections.Generic;

public class GachaConfigs
{
	public GachaElementalRates elemental_rates;
	public int active_vip_gacha_id;
}

public class GachaData
{
	public GachaConfigs gacha_configs;
	public Dictionary<string,Gacha> gacha_list;
}

public class GachaElementalRates
{
	public int element_id;
	public int id;
	public string name;
	public int rate_up_amount;	
}
