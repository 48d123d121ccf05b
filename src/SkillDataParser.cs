/*
 * Builds a skill's description text by pulling numeric values out of its metadata and substituting
 * them into a localized template. The constructor looks up the skill's process entries, and for
 * each effect type reads one or more "base;scale" strings from fixed varList slots, turning each
 * into a level-adjusted number. The collected numbers fill the template's placeholders in order,
 * and GetProcessedValue returns the finished string.
 */
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;

public class SkillDataParser
{
	public SkillDataParser(UnitSkillObject p_skillObject,GameObject p_gameObject)
	{
		List<double> l_values = new List<double>();
		List<ProcessData> l_processedData = new List<ProcessData>();
		// The skill id keys the "unit_skill_data" metadata table; the cast assumes that entry is
		// an MUnitSkillData.
		MUnitSkillData l_data = (MUnitSkillData)GameLoader.Instance.MetaDataManager.GetMetaObject(p_skillObject.m_skillId,"unit_skill_data");
		foreach (ProcessData l_processData in l_data.baseData.processDataList)
		{
			string l_varList = string.Empty;
			// Null process entries are skipped and contribute no value.
			if (l_processData != null) 
			{
				l_processedData.Add(l_processData);
				for (int i = 0; i < l_processData.varList.Count; i++)
				{
					l_varList+=i+"="+l_processData.varList[i]+"|";
				}
				object[] l_currentData = null;
				double l_dataValue = 0;
				// Damage-like effects keep their value pair in varList[1].
				if (l_processData.type == PROC_TYPE.DAMAGE_FX || l_processData.type == PROC_TYPE.IGNORE_DEF_FX || l_processData.type == PROC_TYPE.REVIVE_FX || l_processData.type == PROC_TYPE.ENERGY_FIELD_FX)
				{
					l_currentData = SplitString(l_processData.varList[1]);
					if (l_currentData == null || l_currentData.Length < 1)
						continue;
					double l_currentDataValue1 = double.Parse(l_currentData[0].ToString());
					double l_currentDataValue2 = double.Parse(l_currentData[1].ToString());
					// The value is base times level, except when scale times level is below 1,
					// where it is base times 1; for "10;0.5" at level 3, 0.5*3=1.5, giving 30,
					// while at level 1, 0.5<1 gives 10.
					l_dataValue = l_currentDataValue1 * (l_currentDataValue2 * p_skillObject.m_skillLevel < 1 ? 1 : p_skillObject.m_skillLevel);
					l_values.Add(l_dataValue);
				}
				else if (l_processData.type == PROC_TYPE.BUFF_FX || l_processData.type == PROC_TYPE.STATUS_FX || l_processData.type == PROC_TYPE.STACK_FX || l_processData.type == PROC_TYPE.STATUS_RESISTANCE_FX || l_processData.type == PROC_TYPE.TAUNT_FX)
				{
					// Slots 0 to 7 are read as four pairs: an even slot must be non-empty for the
					// odd slot after it to be parsed, so this type can add up to four values.
					for (int i = 0; i < 8; i++) 
					{
						if (i % 2 == 0)
						{
							if (l_processData.varList[i] == string.Empty) 
								continue;
							l_currentData = SplitString(l_processData.varList[i+1]);
							if(l_currentData == null || l_currentData.Length < 1)
								continue;
							double l_currentDataValue1 = double.Parse(l_currentData[0].ToString());
							double l_currentDataValue2 = double.Parse(l_currentData[1].ToString());
							l_dataValue = l_currentDataValue1 * (l_currentDataValue2 * p_skillObject.m_skillLevel < 1 ? 1 : p_skillObject.m_skillLevel);
							l_values.Add(l_dataValue);
						}
					}
					
				}
				else if (l_processData.type == PROC_TYPE.HP_MP_ON_HIT_FX || l_processData.type == PROC_TYPE.HP_MP_ON_ATTACK_FX)
				{
					// Uses slot 0 if it has text, otherwise slot 1.
					int i = l_processData.varList[0] != string.Empty ? 0 : 1;
					l_currentData = SplitString(l_processData.varList[0+i]);
					if(l_currentData == null || l_currentData.Length < 1)
						continue;
					double l_currentDataValue1 = double.Parse(l_currentData[0].ToString());
					double l_currentDataValue2 = double.Parse(l_currentData[1].ToString());
					l_dataValue = l_currentDataValue1 * (l_currentDataValue2 * p_skillObject.m_skillLevel < 1 ? 1 : p_skillObject.m_skillLevel);
					l_values.Add(l_dataValue);
				}
				else if (l_processData.type == PROC_TYPE.RECOVER_FX)
				{
					// k stays -1 when slots 1, 2, 4 and 5 are all empty, and the entry is then
					// skipped.
					int k = -1;
					
					if(l_processData.varList[2] != string.Empty || l_processData.varList[5] != string.Empty)
					{
						k = l_processData.varList[2] != string.Empty ? 2 : 5;
					}
					// This check runs second, so slot 1 or 4 wins over slot 2 or 5; with slots 1
					// and 5 both filled, k ends as 1.
					if(l_processData.varList[1] != string.Empty || l_processData.varList[4] != string.Empty)
					{
						k = l_processData.varList[1] != string.Empty ? 1 : 4;
					}
					if(k == -1)
						continue;
					l_currentData = SplitString(l_processData.varList[k]);
					if(l_currentData == null || l_currentData.Length < 1)
						continue;
					// These values are parsed as float and widened to double before the same level
					// formula.
					double l_currentDataValue1 = float.Parse(l_currentData[0].ToString());
					double l_currentDataValue2 = float.Parse(l_currentData[1].ToString());
					l_dataValue = l_currentDataValue1 * (l_currentDataValue2 * p_skillObject.m_skillLevel < 1 ? 1 : p_skillObject.m_skillLevel);
					l_values.Add(l_dataValue);
				}
				else if (l_processData.type == PROC_TYPE.SHIELD_BREAK_FX || l_processData.type == PROC_TYPE.REFLECT_FX || l_processData.type == PROC_TYPE.SHIELD_FX || l_processData.type == PROC_TYPE.LEECH_HP_FX || l_processData.type == PROC_TYPE.LEECH_MP_FX || l_processData.type == PROC_TYPE.DMG_REDUCTION || l_processData.type == PROC_TYPE.ELEMENT_WEAKNESS_BONUS_FX || l_processData.type == PROC_TYPE.IGNORE_ENERGY_FIELD_FX || l_processData.type == PROC_TYPE.REDUCE_COMBO_COOLDOWN_FX)
				{
					// These effect types keep their value pair in slot 0.
					l_currentData = SplitString(l_processData.varList[0]);
					if(l_currentData == null || l_currentData.Length < 1)
						continue;
					double l_currentDataValue1 = double.Parse(l_currentData[0].ToString());
					double l_currentDataValue2 = double.Parse(l_currentData[1].ToString());
					l_dataValue = l_currentDataValue1 * (l_currentDataValue2 * p_skillObject.m_skillLevel < 1 ? 1 : p_skillObject.m_skillLevel);
					l_values.Add(l_dataValue);
				}
				else if (l_processData.type == PROC_TYPE.REDUCE_HP_MP_FX)
				{
					// Uses slot 0 if it has text, otherwise slot 2.
					int i = l_processData.varList[0] != string.Empty? 0 : 2;
					l_currentData = SplitString(l_processData.varList[i]);
					if(l_currentData == null || l_currentData.Length < 1)
						continue;
					double l_currentDataValue1 = float.Parse(l_currentData[0].ToString());
					double l_currentDataValue2 = float.Parse(l_currentData[1].ToString());
					l_dataValue = l_currentDataValue1 * (l_currentDataValue2 * p_skillObject.m_skillLevel < 1 ? 1 : p_skillObject.m_skillLevel);
					l_values.Add(l_dataValue);
				}
			}
		}
        // The template key is built by formatting the skill id into the description constant.
        string l_localisedText = EvbeDor.Service.Get<LocalizationService>().GetLocalizedText(string.Format(LocalizationConstant.UNIT_SKILL_DESCRIPTION_TEXT, p_skillObject.m_skillId),p_gameObject);
		
		// One to five values fill placeholders {0} to {4} in collection order; with zero or more
		// than five values the template is returned unformatted.
		switch (l_values.Count)
		{
			case 1:
				m_returnValue = string.Format(l_localisedText, l_values[0].ToString());
			break;
			case 2:
				m_returnValue = string.Format(l_localisedText, l_values[0].ToString(),l_values[1].ToString());
			break;
			case 3:
				m_returnValue = string.Format(l_localisedText, l_values[0].ToString(),l_values[1].ToString(),l_values[2].ToString());
			break;
			case 4:
				m_returnValue = string.Format(l_localisedText, l_values[0].ToString(),l_values[1].ToString(),l_values[2].ToString(),l_values[3].ToString());
			break;
			case 5:
			m_returnValue = string.Format(l_localisedText, l_values[0].ToString(),l_values[1].ToString(),l_values[2].ToString(),l_values[3].ToString(),l_values[4].ToString());
			break;
			default:
			m_returnValue = l_localisedText;
			break;
		}
	}
	
	public string GetProcessedValue()
	{
		return m_returnValue;
	}
	
	/// <summary>
	/// Splits on ';' only, so "10;0.5" gives base "10" and scale "0.5".
	/// </summary>
	private object[] SplitString(string p_value)
	{
		char[] splitChar = {';'};
		object[] l_splitData = p_value.Split(splitChar);
		return l_splitData;
	}
	/// <summary>
	/// Stays empty until the constructor sets it from the template.
	/// </summary>
	private string m_returnValue = string.Empty;
}
