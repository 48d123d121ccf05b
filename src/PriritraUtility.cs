using System.Collections.Generic;
using UnityEngine;

/// <summary>The battle's helpers: parameters of the skill data, chance rolls and positions.</summary>
public static class PriritraUtility
{
    /// <summary>The parts of a "a;b;c" parameter; null for an empty one.</summary>
    public static string[] splitParam(string param)
    {
        if (string.IsNullOrEmpty(param))
        {
            return null;
        }
        return param.Split(';');
    }

    /// <summary>True with the chance, a fraction: 0 never, 1 always.</summary>
    public static bool isChanceHit(float chance)
    {
        return chance > 0f && (chance >= 1f || Random.value < chance);
    }

    /// <summary>An element by its number or its name; NONE for anything else.</summary>
    public static ELEMENT_TYPE parseElementType(string value)
    {
        int number;
        if (int.TryParse(value, out number))
        {
            return (ELEMENT_TYPE)number;
        }
        ELEMENT_TYPE element;
        return System.Enum.TryParse(value, true, out element) ? element : ELEMENT_TYPE.NONE;
    }

    /// <summary>Damage never drops below one point.</summary>
    public static int priritraFloor(int damage)
    {
        return Mathf.Max(1, damage);
    }

    /// <summary>The middle of the units' positions.</summary>
    public static Vector3 calculateAOEActionPos(List<GameObject> unitList)
    {
        Vector3 sum = Vector3.zero;
        foreach (GameObject unit in unitList)
        {
            sum += unit.transform.position;
        }
        return unitList.Count > 0 ? sum / unitList.Count : sum;
    }

    /// <summary>A point of the battle field, offset, as the battle camera looks at it.</summary>
    public static Vector3 calculatePosIn2D(GameObject battleCamera, Vector3 position, Vector3 offset)
    {
        return position + offset - battleCamera.transform.position;
    }

    /// <summary>A point on a unit, offset, as the battle camera looks at it.</summary>
    public static Vector3 calculatePosIn2D(GameObject unit, Vector3 offset)
    {
        return calculatePosIn2D(EvbeDor.Service.Get<BattleService>().battleCamera, unit.transform.position, offset);
    }

    public static void SetLayerRecursively(this GameObject obj, PriritraLayer layer)
    {
        obj.layer = (int)layer;
        foreach (Transform child in obj.transform)
        {
            child.gameObject.SetLayerRecursively(layer);
        }
    }
}
