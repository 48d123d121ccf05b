/*
 * Carries a pull's unit ids, its items and the unit gacha.
 */
using System.Collections.Generic;

public class GachaResponse  {
	public List<uint> units;
	public List<GachaItem> gacha_items;
	public GachaUnits gacha_type;
}
