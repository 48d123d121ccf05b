/*
 * A Gacha whose nested unit maps are exposed through Units, which returns the u field itself.
 */
using System.Collections.Generic;


public class GachaUnits : Gacha
{
	public Dictionary<string,Dictionary<string, uint>> u;
	public Dictionary<string, Dictionary<string,uint>> Units
	{
		get
		{
			return u;
		}
	}
}
