/*
 * Holds static helpers: a hex colour split into channels, query-string parsing, relative time
 * text, and horizontal layout of two labels around a sprite. Only CenterUI touches scene objects,
 * and IsFXSupported always returns false. The design width and height are public mutable statics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Utilities
{
	public static int designedWidth = 640;
	public static int designedHeight = 960;
	
	/// <summary>
	/// Masks and shifts each byte of a packed 0xRRGGBB value, so 0x336699 gives R 51, G 102, B 153.
	/// </summary>
	public static RGB GetRGB(int colorInHex)
	{
		RGB rgb;
		rgb.R = (colorInHex & 0xff0000) >> 16;
        rgb.G = (colorInHex & 0x00ff00) >> 8;
        rgb.B = (colorInHex & 0x0000ff);
		return rgb;
	}
	
	public static Dictionary<string, string> GetDictionaryFromQueryString(string sParams)
	{
		// Splits the string on '&' pairs and then on '=', so "a=1&b=2" gives a to 1 and b to 2.
		string[] sParams_array = sParams.Split(new char[]{'&'});
		Dictionary<string, string> dictTemp = new Dictionary<string, string>();
		foreach(string s in sParams_array)
		{
			string[] querySplits = s.Split(new char[]{'='});
			// Dictionary.Add throws on a repeated key, and a pair without '=' has no second part,
			// so indexing it throws.
			dictTemp.Add(querySplits[0], querySplits[1]);
		}
		return dictTemp;
	}
	
	public static bool IsFXSupported()
	{
		return false;
	}
	
	public static string FormattedTimeSince(long timestamp, bool isExpiredTime)
	{
		DateTime time = EvbeDor.EvbeDorUtilities.ConvertFromUnixTimestamp(timestamp);
		DateTime utcNow = DateTime.UtcNow;
		// The seconds elapsed since the timestamp are truncated to whole seconds.
		long s = (long)((utcNow - time).TotalSeconds);
		string isExpiredTimeStr;
		
		if(isExpiredTime == false)
			isExpiredTimeStr = " ago";
		else
			isExpiredTimeStr = " later";
		
		if(isExpiredTime == true)
		{
			// For a time in the future the difference is negative, so it is flipped to give a
			// positive count with the " later" suffix.
			s *=  -1;
		}
		
		long unit;
		string mStr = "";
		
		if (s < 60)
        {
            // A difference of exactly zero prints "Just now" without any suffix.
            if (s == 0)
			{
                mStr = "Just now";
			}
            else
            {
                unit = s;
                mStr = unit + " second" + (unit > 1 ? "s" : "") + isExpiredTimeStr;
            }
        }
        else if (s < 60 * 60)
        {
            unit = (s / 60);
            mStr = unit + " minute" + (unit > 1 ? "s" : "") + isExpiredTimeStr;
        }
        else if (s < (60 * 60 * 24))
        {
            // Integer division floors each unit, so 3700 seconds gives 61 minutes, then 1 hour,
            // printed as "1 hour ago".
            unit = ((s / 60) / 60);
            mStr = unit + " hour" + (unit > 1 ? "s" : "") + isExpiredTimeStr;
        }
        else if (s < (60 * 60 * 24 * 7))
        {
            unit = (((s / 60) / 60) / 24);
            mStr = unit + " day" + (unit > 1 ? "s" : "") + isExpiredTimeStr;
        }
        else if (s < (60 * 60 * 24 * 30))
        {
            // This bucket covers 7 to 29 days, so it prints 1 to 4 weeks.
            unit = ((((s / 60) / 60) / 24) / 7);
            mStr = unit + " week" + (unit > 1 ? "s" : "") + isExpiredTimeStr;
        }
        else if (s < (60 * 60 * 24 * 180))
        {
            // Months are counted as 30 days, up to 180 days, which gives 1 to 5 months.
            unit = (((s / 60) / 60) / 24) / 30;
            mStr = unit + " month" + (unit > 1 ? "s" : "") + isExpiredTimeStr;
        }
        else
			mStr = time.ToString("dd/MM/yyyy");
		
		return mStr;
	}
	
	/// <summary>
	/// Lays out label1, sprite and label2 left to right on local x, so that the row is centred.
	/// Label widths come from the font's printed text size times the x scale, and the sprite and
	/// background widths come from their x scale alone.
	/// </summary>
	public static void CenterUI(GameObject background, GameObject label1Obj, GameObject spriteObj, GameObject label2Obj, float spacing = 5, bool centerOnScreen = true)
	{
		float totalWidth = 0;
		float bgWidth = 0;
		float label1Width = 0;
		float label2Width = 0;
		float spriteWidth = 0;
		
		
		if (label1Obj != null)
		{
			UILabel label1 = label1Obj.GetComponent<UILabel>();
			label1Width = label1.font.CalculatePrintedSize(label1.text, true, UIFont.SymbolStyle.None).x * label1Obj.transform.localScale.x;
		}

		if (background != null)
		{
			bgWidth = background.transform.localScale.x;
		}
		
		if (label2Obj != null)
		{
			UILabel label2 = label2Obj.GetComponent<UILabel>();
			label2Width = label2.font.CalculatePrintedSize(label2.text, true, UIFont.SymbolStyle.None).x * label2Obj.transform.localScale.x;
		}
		
		if (spriteObj != null)
		{
			spriteWidth = spriteObj.transform.localScale.x;
		}
		
		// The spacing is not included in this total, so only the label and sprite widths decide
		// the start point.
		totalWidth = label1Width + label2Width + spriteWidth;
		
		float point;
		if(centerOnScreen)
		{
			point = -(totalWidth/2f);
		}
		else
		{
			// With centerOnScreen off, the start point also moves left by half the background
			// width, so for a row 200 wide and a background 100 wide it is -150.
			point = -(totalWidth + bgWidth)/2f;
			
		}
		if (label1Obj != null)
		{
			label1Obj.transform.localPosition = new Vector3(point, label1Obj.transform.localPosition.y, label1Obj.transform.localPosition.z);
		}
		
		if (spriteObj != null)
		{
			if (label1Obj != null)
			{
				// The sprite follows label1 directly, with no spacing between them.
				spriteObj.transform.localPosition = new Vector3(label1Obj.transform.localPosition.x + label1Width, spriteObj.transform.localPosition.y, spriteObj.transform.localPosition.z);
			}
			else 
			{
				spriteObj.transform.localPosition = new Vector3(point, spriteObj.transform.localPosition.y, spriteObj.transform.localPosition.z);
			}
		}
		
		if (label2Obj != null)
		{
			if (label1Obj != null)
			{
				// For example, label1 100, sprite 20 and spacing 5 with centering put label1 at
				// -100, the sprite at 0, and label2 at 25.
				label2Obj.transform.localPosition = new Vector3(label1Obj.transform.localPosition.x + label1Width + spriteWidth + spacing, label2Obj.transform.localPosition.y, label2Obj.transform.localPosition.z);
			}
			else if (spriteObj != null)
			{
				// When both label1 and the sprite are null, label2 keeps its current position.
				label2Obj.transform.localPosition = new Vector3(spriteObj.transform.localPosition.x + spriteWidth + spacing, label2Obj.transform.localPosition.y, label2Obj.transform.localPosition.z);
			}
		}

	}
}
