/*
 * Provides extension methods for Unity objects and UI widgets. It covers button colors and
 * sprites, alpha changes with frame-driven fades, label scaling and localized text, inline icons
 * beside wrapped text, a simulated drop arc, row layout of children, a counting label, number
 * formatting, and a caret-separated table parser whose rows feed a JSON builder. The class holds
 * no fields, so calls share no state. The GameObject overloads collect UILabels from the object
 * and its children and hand each to the matching UILabel overload. The fade coroutines build on
 * setAlpha and updateAlpha, and SetLocalizedTextBestFit finishes in BestFitSize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace UnityExtensions
{
	using System;
	using System.Text.RegularExpressions;

	public static class GeneralExtensions
	{
		/// <summary>
		/// Returns true at the first item the predicate accepts and evaluates no later items; an
		/// empty or fully rejected sequence sets first to default and returns false.
		/// </summary>
		public static bool TryGetFirst<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate, out TSource first)
		{
			foreach (var item in source)
			{
				if (predicate(item))
				{
					first = item;
					return true;
				}
			}

			first = default (TSource);
			return false;
		}
		/// <summary>
		/// Transparent black, which is default(Color), stands for "not given" and becomes white or
		/// gray, so that exact color cannot be passed in. When isChangeColor is false the button is
		/// left untouched, and unlike SetButtonEnable this never changes isEnabled.
		/// </summary>
		public static void SetButtonToggle(this UIButton targetbtn, bool isToggleOn, bool isChangeColor = true, Color toggleOnColor = default(Color), Color toggleOffColor = default(Color))
		{
			if (toggleOnColor == default(Color))
			{
				toggleOnColor = Color.white;
			}
			if (toggleOffColor == default(Color))
			{
				toggleOffColor = Color.gray;
			}
			if (isChangeColor == false)
			{
				return;
			}

			if (isToggleOn == true)
			{
				targetbtn.defaultColor = toggleOnColor;
				targetbtn.hover = toggleOnColor;
			}
			else
			{
				targetbtn.defaultColor = toggleOffColor;
				targetbtn.hover = toggleOffColor;
			}

			targetbtn.UpdateColor(isToggleOn, true);
		}

		public static void SetButtonEnable(this UIButton targetbtn, bool isEnable, bool isChangeColor = true, Color toggleOnColor = default(Color), Color toggleOffColor = default(Color))
		{
			if (toggleOnColor == default(Color))
			{
				toggleOnColor = Color.white;
			}
			if (toggleOffColor == default(Color))
			{
				toggleOffColor = Color.gray;
			}

			if (isChangeColor == true)
			{
				if (isEnable == true)
				{
					targetbtn.defaultColor = toggleOnColor;
					targetbtn.hover = toggleOnColor;
				}
				else
				{
					targetbtn.defaultColor = toggleOffColor;
					targetbtn.hover = toggleOffColor;
				}

				targetbtn.UpdateColor(isEnable, true);
			}

			// Applied whether or not colors changed, so callers can enable or disable with
			// isChangeColor false and keep the current colors.
			targetbtn.isEnabled = isEnable;
		}

		/// <summary>
		/// Sprite name precedence is a non-empty targetSpriteName, then the UIImageButton's normal
		/// and pressed names, then the child sprite's current name. Example: enable false, no
		/// target, image button normal "a" and pressed "b" gives sprite "b", grey only if greyOut
		/// is set.
		/// </summary>
		public static void SetButtonEnable(this GameObject buttonObject, bool enable, string targetSpriteName = "", bool greyOut = false)
		{
			if (buttonObject == null)
			{
				return;
			}

			Collider collider = buttonObject.GetComponent<Collider>();
			if (collider != null)
			{
				collider.enabled = enable;
			}

			// Both states start from the same argument, so a non-empty targetSpriteName is shown
			// whether the button is enabled or disabled.
			string normalSprite = targetSpriteName;
			string pressedSprite = targetSpriteName;

			UIImageButton imageButton = buttonObject.GetComponent<UIImageButton>();
			if (imageButton != null)
			{
				imageButton.enabled = enable;

				if(normalSprite == string.Empty)
				{
					normalSprite = imageButton.normalSprite;
				}
				if(pressedSprite == string.Empty)
				{
					pressedSprite = imageButton.pressedSprite;
				}
			}

			// Only the first UISprite found on the object or its children is changed.
			UISprite sprite = buttonObject.GetComponentInChildren<UISprite>();
			if (sprite != null)
			{
				if(normalSprite == string.Empty)
				{
					normalSprite = sprite.spriteName;
				}
				if (pressedSprite == string.Empty)
				{
					pressedSprite = sprite.spriteName;
				}
				sprite.spriteName = enable ? normalSprite : pressedSprite; 
				// White whenever enabled or when greyOut is false; only a disabled button with
				// greyOut is tinted grey.
				sprite.color = enable ? Color.white : greyOut ? Color.grey : Color.white;
				sprite.MakePixelPerfect();
			}
		}

		/// <summary>
		/// Hover reuses the normal sprite. Without a UIImageButton the method returns before
		/// touching the child sprite, and otherwise the child sprite shows the normal name at once.
		/// </summary>
		public static void SetImageButton(this GameObject buttonObject, string normalSprite, string pressedSprite)
		{
			if (buttonObject == null)
			{
				return;
			}

			UIImageButton imageButton = buttonObject.GetComponent<UIImageButton>();

			if (imageButton == null)
			{
				return;
			}
			imageButton.normalSprite = normalSprite;
			imageButton.hoverSprite = normalSprite;
			imageButton.pressedSprite = pressedSprite;

			UISprite sprite = buttonObject.GetComponentInChildren<UISprite>();
			if (sprite != null)
			{
				sprite.spriteName = normalSprite; 
			}
		}

		public static void SetButtonColor(this GameObject buttonObject, Color color)
		{
			if (buttonObject == null)
			{
				return;
			}
			UISprite sprite = buttonObject.GetComponentInChildren<UISprite>();

			if (sprite != null)
			{
				sprite.color = color;
			}
		}

		/// <summary>
		/// Keeps red, green and blue and replaces only alpha.
		/// </summary>
		public static void setAlpha(this SpriteRenderer sprite, float alpha)
		{
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
		}

		/// <summary>
		/// Adds the offset with no clamping, so alpha 0.9 plus 0.2 stores 1.1 in the color.
		/// </summary>
		public static void updateAlpha(this SpriteRenderer sprite, float offset)
		{
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, sprite.color.a + offset);
		}

		public static void setAlpha(this tk2dSprite sprite, float alpha)
		{
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
		}

		public static void updateAlpha(this tk2dSprite sprite, float offset)
		{
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, sprite.color.a + offset);
		}

		/// <summary>
		/// Unlike the SpriteRenderer and tk2dSprite overloads, the widget overloads do nothing for
		/// a null widget.
		/// </summary>
		public static void setAlpha(this UIWidget widget, float alpha)
		{
			if (widget == null)
			{
				return;
			}
			widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, alpha);
		}

		public static void updateAlpha(this UIWidget widget, float offset)
		{
			if (widget == null)
			{
				return;
			}
			widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, widget.color.a + offset);
		}

		/// <summary>
		/// Each frame adds speed times deltaTime to the current alpha, and the final setAlpha
		/// absorbs drift from uneven frames. Example: 0 to 1 over 0.5 s at 0.1 s frames gives speed
		/// 2 and five steps of 0.2. A duration of zero or less skips the loop and sets endAlpha on
		/// the first step. Because steps are added to the live alpha, any other alpha change during
		/// the fade carries through until the final snap.
		/// </summary>
		public static IEnumerator fadeFlow(this SpriteRenderer sprite, float startAlpha, float endAlpha, float duration)
		{
			setAlpha(sprite, startAlpha);

			float speed = (endAlpha - startAlpha) / duration;
			float time = 0;
			while (time < duration)
			{
				float deltaTime = Time.deltaTime;
				updateAlpha(sprite, speed * deltaTime);
				time += deltaTime;
				yield return null;
			}
			setAlpha(sprite, endAlpha);
			yield return null;
		}

		public static IEnumerator fadeFlow(this tk2dSprite sprite, float startAlpha, float endAlpha, float duration)
		{
			setAlpha(sprite, startAlpha);

			float speed = (endAlpha - startAlpha) / duration;
			float time = 0;
			while (time < duration)
			{
				float deltaTime = Time.deltaTime;
				updateAlpha(sprite, speed * deltaTime);
				time += deltaTime;
				yield return null;
			}
			setAlpha(sprite, endAlpha);
			yield return null;
		}

		/// <summary>
		/// With a null widget the helpers return early, so this coroutine still waits out the
		/// duration but changes nothing.
		/// </summary>
		public static IEnumerator fadeFlow(this UIWidget widget, float startAlpha, float endAlpha, float duration)
		{
			setAlpha(widget, startAlpha);
			float speed = (endAlpha - startAlpha) / duration;
			float time = 0;
			while (time < duration)
			{
				float deltaTime = Time.deltaTime;
				updateAlpha(widget, speed * deltaTime);
				time += deltaTime;
				yield return null;
			}
			setAlpha(widget, endAlpha);
			yield return null;
		}

		/// <summary>
		/// Negates x scale only, so calling it twice restores the original orientation.
		/// </summary>
		public static void FlipWidget(this UIWidget widget)
		{
			if (widget == null)
			{
				return;
			}
			widget.transform.localScale = new Vector3(-widget.transform.localScale.x, widget.transform.localScale.y, widget.transform.localScale.z);
		}

		/// <summary>
		/// Convert.ToInt64 rounds fractional values and throws on text that is not a number. The
		/// en-US currency format with no decimals turns 1234567 into "$1,234,567", and Remove drops
		/// the leading symbol, giving "1,234,567". Negatives return "Invalid" first, so the removed
		/// character is always the symbol.
		/// </summary>
		public static string Format(this object number)
		{
			Int64 tmpNumber = Convert.ToInt64(number);
			if (tmpNumber < 0)
			{
				return "Invalid";
			}

			CultureInfo ci = CultureInfo.CreateSpecificCulture("en-US");
			return String.Format(ci.NumberFormat, "{0:C0}", tmpNumber).Remove(0, 1);
		}

		/// <summary>
		/// Strips commas and parses as int, so "1,234,567" gives 1234567. Values outside the int
		/// range throw OverflowException, and null becomes an empty string that int.Parse rejects.
		/// </summary>
		public static int UnFormat(this object number)
		{
			string tmpNumString = Convert.ToString(number);
			tmpNumString = tmpNumString.Replace(",", string.Empty);
			return int.Parse(tmpNumString);
		}

		public static List<List<string>> Parse(this string csvContent)
		{
			List<List<string>> table = new List<List<string>>();

			string[] lines = csvContent.Split('\n');
			int count = 1;
			int columnCount = lines[0].Split('^').Length;
			foreach (string line in lines)
			{
				if (line != string.Empty)
				{
					string[] columns = line.Split('^');
					List<string> row = columns.ToList();
					table.Add(row);
					if (columns.Length != columnCount)
					{
						Debug.LogError("Something wrong with MTF at line: " + count + " columnCount: " + columns.Length + "/" + columnCount);
					}
				}
				count++;
			}

			return table;
		}

		/// <summary>
		/// Row 0 supplies the keys and each later row becomes one object. Values are pasted in raw,
		/// so string values must already carry their quotes. The loop runs to the row's own length,
		/// so a row longer than the header throws ArgumentOutOfRangeException, and a row with
		/// nothing from startColumn on stays "{}".
		/// </summary>
		public static List<string> GetJsonFromTable(this List<List<string>> table, int startColumn)
		{
			List<string> ret = new List<string>();

			for (int i = 1; i < table.Count; ++i)
			{
				string json = "{}";
				for (int j = startColumn; j < table[i].Count; ++j)
				{
					string column = table[0][j].Replace("\r", string.Empty);
					string value = table[i][j].Replace("\r", string.Empty);
					string item = "\"" + column + "\":" + value;

					// Every item is inserted just after '{', so keys come out in reverse column
					// order. Example: header [id,name,hp], row [7,"x",10], startColumn 1 gives
					// {"name":"x"}, then {"hp":10,"name":"x"}.
					if (json.Equals("{}"))
					{
						json = json.Insert(1, item);
					}
					else
					{
						json = json.Insert(1, item + ",");
					}
				}

				ret.Add(json);
			}

			return ret;
		}

		public static void SetTexture(this UITexture texture, Texture targetTex, bool pixelPerfect = false)
		{
			if (texture == null)
			{
				return;
			}
			// Each call builds a new material, so textures set this way never share one.
			Material mat = new Material(Shader.Find("Unlit/Transparent Colored"));
			mat.mainTexture = targetTex;
			texture.material = mat;

			if (pixelPerfect == true)
			{
				texture.MakePixelPerfect();
			}
		}

		/// <summary>
		/// The string from Text.Get(labelKey) is used as is, or as a format string when parameters
		/// are given, and the label is then rescaled by BestFitSize.
		/// </summary>
		public static void SetLocalizedTextBestFit(this UILabel label, string labelKey, float maxHeight = 0, params object[] param)
		{
			if (label == null)
			{
				return;
			}

			// Calling without extra arguments yields an empty params array, while an explicit null
			// array also lands here.
			if (param == null || param.Count() == 0)
			{
				label.text = Text.Get(labelKey);
			}
			else
			{
				label.text = string.Format(Text.Get(labelKey), param);
			}

			BestFitSize(label, maxHeight);
		}

		/// <summary>
		/// Applies the same key and parameters to every UILabel on the object and its children.
		/// </summary>
		public static void SetLocalizedTextBestFit(this GameObject label, string labelKey, float maxHeight = 0, params object[] param)
		{
			if (label == null)
			{
				return;
			}

			UILabel[] labels = label.GetComponentsInChildren<UILabel>();

			if (labels != null)
			{
				foreach (UILabel targetText in labels)
				{
					SetLocalizedTextBestFit(targetText, labelKey, maxHeight, param);
				}
			}
		}

		/// <summary>
		/// With autoConstraint set, ConstraintSize only shrinks labels that overflow; fitting
		/// labels keep their scale.
		/// </summary>
		public static void SetLocalizedText(this UILabel label, string labelKey, bool autoConstraint = true, params object[] param)
		{
			if (label == null)
			{
				return;
			}

			if (param == null || param.Count() == 0)
			{
				label.text = Text.Get(labelKey);
			}
			else
			{
				label.text = string.Format(Text.Get(labelKey), param);
			}

			if (autoConstraint)
			{
				label.ConstraintSize();
			}
		}

		public static void SetLocalizedText(this GameObject label, string labelKey, bool autoConstraint = true, params object[] param)
		{
			if (label == null)
			{
				return;
			}

			UILabel[] labels = label.GetComponentsInChildren<UILabel>();

			if (labels != null)
			{
				foreach (UILabel targetText in labels)
				{
					SetLocalizedText(targetText, labelKey, autoConstraint, param);
				}
			}
		}

		/// <summary>
		/// Printed width in font units times the x scale; ConstraintSize compares this against the
		/// allowed width.
		/// </summary>
		public static float GetLabelWidth(this UILabel label)
		{
			float unscaledWidth = label.font.CalculatePrintedSize(label.text, true, UIFont.SymbolStyle.None).x;
			return unscaledWidth * label.transform.localScale.x;
		}

		public static float GetLabelHeight(this UILabel label)
		{
			float unscaledHeight = label.font.CalculatePrintedSize(label.text, true, UIFont.SymbolStyle.None).y;
			return unscaledHeight * label.transform.localScale.y;
		}

		public static void ConstraintSize(this GameObject label, int minWidth = 0)
		{
			if (label == null)
			{
				return;
			}

			UILabel[] labels = label.GetComponentsInChildren<UILabel>();

			if (labels != null)
			{
				foreach (UILabel targetText in labels)
				{
					ConstraintSize(targetText, minWidth);
				}
			}
		}

		public static void ConstraintSize(this UILabel label, int minWidth = 0, int numLines = 0)
		{
			if (label == null || label.font == null)
			{
				return;
			}
			Vector3 tmpOrigin = label.transform.localScale;
			// localScale on NGUI labels is the font size, so this raises both axes to at least
			// minWidth before measuring.
			if (tmpOrigin.x < minWidth)
			{
				label.transform.localScale = new Vector3(minWidth, minWidth, label.transform.localScale.z);
			}

			float unscaledWidth = label.font.CalculatePrintedSize(label.text, true, UIFont.SymbolStyle.None).x;
			float constraintWidth = label.GetLabelWidth();

			// Allowed width is lineWidth times the label's maxLineCount, or numLines when that is
			// zero. When both are zero it stays one line wide. The text is measured as one
			// unwrapped line against that total.
			int maxWidth = label.lineWidth;
			int tmpLineCount = (label.maxLineCount != 0 ? label.maxLineCount : numLines);
			if (tmpLineCount > 0)
			{
				maxWidth *= tmpLineCount;
			}

			if (maxWidth == 0)
			{
				D.Warn("This label cannot be constrainted.");
				return;
			}

			// Only shrinks. Example: unscaled width 20 at scale 30 is 600 wide; with lineWidth 400
			// and one line the scale becomes 400/20 = 20.
			if (constraintWidth > maxWidth)
			{
				float scaleFactor = maxWidth/unscaledWidth;
				label.transform.localScale = new Vector3(scaleFactor, scaleFactor, label.transform.localScale.z);
			}
		}

		/// <summary>
		/// Shrinks both axes in proportion when the measured height exceeds maxHeight; a maxHeight
		/// of zero or less turns this off. Example: height 40, maxHeight 30, scale 20 gives
		/// 30/40*20 = 15.
		/// </summary>
		public static void BestFitByHeight(this UILabel label, float maxHeight)
		{
			if (label == null)
			{
				return;
			}

			Bounds widgetBound = NGUIMath.CalculateRelativeWidgetBounds(label.transform);
			float constraintHeight = widgetBound.size.y;

			if (constraintHeight > maxHeight && maxHeight > 0)
			{
				float scaleFactor = maxHeight/constraintHeight * label.transform.localScale.y;
				label.transform.localScale = new Vector3(scaleFactor, scaleFactor, label.transform.localScale.z);
			}
		}

		/// <summary>
		/// Unlike ConstraintSize, this can grow the label as well as shrink it, setting the scale
		/// so one unwrapped line fills lineWidth. A positive maxHeight caps the scale factor
		/// itself. Example: lineWidth 300 and unscaled width 10 give 30, capped to 24 when
		/// maxHeight is 24. Empty text or zero lineWidth logs a warning and leaves the scale alone.
		/// </summary>
		public static void BestFitSize(this UILabel label, float maxHeight)
		{
			if (label == null)
			{
				return;
			}

			float unscaledWidth = label.font.CalculatePrintedSize(label.text, true, UIFont.SymbolStyle.None).x;
			int maxWidth = label.lineWidth;

			if(maxWidth == 0 || unscaledWidth == 0)
			{
				D.Warn("This label cannot be best fitted.");
				return;
			}

			float scaleFactor = maxWidth/unscaledWidth;

			if(maxHeight > 0 && scaleFactor > maxHeight)
			{
				scaleFactor = maxHeight;
			}

			label.transform.localScale = new Vector3(scaleFactor, scaleFactor, label.transform.localScale.z);
		}

		/// <summary>
		/// Depth is only written when positive, so the default 0 keeps the sprite's current depth.
		/// </summary>
		public static void SetSprite(this UISprite sprite, string spriteName, bool pixelPerfect = true, int depth = 0)
		{
			if (sprite == null)
			{
				return;
			}
			sprite.spriteName = spriteName;

			if (pixelPerfect == true)
			{
				sprite.MakePixelPerfect();
			}

			if (depth > 0)
			{
				sprite.depth = depth;
			}
		}

		/// <summary>
		/// An inactive object is skipped entirely, so enabling it before activation has no effect.
		/// Emission is toggled on every ParticleSystem in the object and its children. Renderers
		/// are hidden at once only when offImmediately is set; otherwise particles already alive
		/// stay visible as emission stops. Enabling clears and replays each system so it restarts
		/// from empty.
		/// </summary>
		public static void SetParticleEnable(this GameObject particleObject, bool setEnable, bool offImmediately = true)
		{
			if (particleObject == null || particleObject.activeSelf == false)
			{
				return;
			}

			ParticleSystem[] particles = particleObject.GetComponentsInChildren<ParticleSystem>();

			if (particles == null || particles.Length == 0)
			{
				return;
			}

			foreach (ParticleSystem emitter in particles)
			{
				emitter.enableEmission = setEnable;

				if(setEnable == true || offImmediately == true)
				{
					emitter.renderer.enabled = setEnable;

					if (setEnable == true)
					{
						emitter.Clear();
						emitter.Play();
					}
				}
			}
		}

		/// <summary>
		/// Looks only at legacy ParticleEmitter components on the object itself, not its children.
		/// Enabling clears existing particles before emission resumes.
		/// </summary>
		public static void SetParticleEmitterEnable(this GameObject particleObject, bool setEnable, bool offImmediately = true)
		{
			if (particleObject == null || particleObject.activeSelf == false)
			{
				return;
			}

			ParticleEmitter[] emitters = particleObject.GetComponents<ParticleEmitter>();

			if (emitters == null || emitters.Length == 0)
			{
				return;
			}

			foreach (ParticleEmitter emitter in emitters)
			{
				emitter.emit = setEnable;

				if(setEnable == true || offImmediately == true)
				{
					emitter.renderer.enabled = setEnable;

					if(setEnable == true)
					{
						emitter.ClearParticles();
					}
				}
			}
		}

		/// <summary>
		/// Requires children named "0" to "6" carrying UISprites and a child "text" carrying a
		/// UILabel; a missing child throws. Angle brackets are stripped, and each token of L or M
		/// plus a digit is replaced by the replacement text. Icons are then placed for tokens
		/// falling in the first two wrapped lines. The icon count per call equals the matched
		/// tokens that land there.
		/// </summary>
		public static void FormatMultipleLine(this GameObject parentObject, string description, string replacement, GalnovoAction UpdateIcon)
		{
			int maxLine = 2;

			for (int i = 0; i < 7; ++i)
			{
				parentObject.transform.FindChild(i.ToString()).gameObject.GetComponent<UISprite>().enabled = false;
			}

			UILabel label = parentObject.transform.FindChild("text").gameObject.GetComponent<UILabel>();

			description = description.Replace("<", string.Empty);
			description = description.Replace(">", string.Empty);
			Regex pattern = new Regex("[LM]\\d");
			MatchCollection matchcollection = pattern.Matches(description);
			description = pattern.Replace(description, replacement);

			label.text = description;

			int index = 0;
			int count = 0;
			for(int i = 0; i < maxLine; ++i)
			{
				// Wrap width is divided by the x scale because WrapText works in unscaled font
				// units; the 1 limits the result to the text that fits on one line.
				string wrapText = label.font.WrapText(description, label.lineWidth / label.transform.localScale.x, 1);

				while (index < matchcollection.Count && matchcollection[index].Index - count < wrapText.Length)
				{
					UpdateIcon.InvokeEvent(index, matchcollection[index].Value);

					// The icon's x is the printed width of the line text before the token, scaled,
					// plus half the icon's width. Its y drops by one label scale per line, which
					// is used as the line height.
					Vector2 offset = label.font.CalculatePrintedSize(wrapText.Substring(0, matchcollection[index].Index - count), true, UIFont.SymbolStyle.None);
					GameObject parent = parentObject.transform.FindChild(index.ToString()).gameObject;
					parent.transform.localPosition = new Vector3(offset.x * label.transform.localScale.x + parent.transform.localScale.x / 2, -parent.transform.localScale.y/2 - i * label.transform.localScale.y, -10);
					parent.GetComponent<UISprite>().enabled = true;
					index++;
				}

				// With two lines, count equals the first line's length, which turns absolute token
				// offsets into offsets within the second line.
				count = wrapText.Length;
				description = description.Substring(wrapText.Length);
			}
		}

		/// <summary>
		/// Requires the same child layout as FormatMultipleLine. Tokens of L, M or W plus a digit
		/// are removed from the text and their icons laid in one row below it. Example: text 30
		/// tall and iconSize 40 give height 70. The label moves up by 35 minus half its y scale,
		/// and icons sit at y = -35 + 20 = -15. With iconSize 40 and interval 10 they step 50
		/// apart. Without tokens the label stays at the origin and every icon stays hidden.
		/// </summary>
		public static void FormatMultipleLineEx(this GameObject parentObject, string description, float iconSize, float interval, GalnovoAction UpdateIcon)
		{
			for (int i = 0; i < 7; ++i)
			{
				parentObject.transform.FindChild(i.ToString()).gameObject.GetComponent<UISprite>().enabled = false;
			}

			UILabel label = parentObject.transform.FindChild("text").gameObject.GetComponent<UILabel>();

			description = description.Replace("<", string.Empty);
			description = description.Replace(">", string.Empty);
			Regex pattern = new Regex("[LMW]\\d");
			MatchCollection matchcollection = pattern.Matches(description);
			description = pattern.Replace(description, string.Empty);

			label.transform.localPosition = Vector3.zero;
			label.text = description;

			Bounds labelBounds = NGUIMath.CalculateRelativeWidgetBounds(parentObject.transform, label.transform);

			if (matchcollection.Count > 0)
			{
				float height = labelBounds.extents.y * 2 + iconSize;
				float newY = label.transform.localPosition.y - height / 2 + iconSize / 2;
				label.transform.localPosition = new Vector3(label.transform.localPosition.x, label.transform.localPosition.y + height / 2 - label.transform.localScale.y / 2, label.transform.localPosition.z);

				float offsetX = 0;
				for (int i = 0; i < matchcollection.Count; ++i)
				{
					UpdateIcon.InvokeEvent(i, matchcollection[i].Value);

					GameObject parent = parentObject.transform.FindChild(i.ToString()).gameObject;
					// Zeroing first makes the next line's localPosition.x term zero, so x depends
					// only on the icon's own width and offsetX.
					parent.transform.localPosition = Vector3.zero;
					parent.transform.localPosition = new Vector3(parent.transform.localScale.x / 2 + parent.transform.localPosition.x + offsetX, newY, -10);
					parent.GetComponent<UISprite>().enabled = true;

					offsetX += iconSize + interval;
				}
			}
		}

		/// <summary>
		/// Launches upward at sqrt(2·a·h) so the object rises exactly peakY minus the start height.
		/// Example: a 20, start 0, peak 5 gives about 14.14 and a rise of about 0.71 s. Each frame
		/// moves by the exact kinematic step v·dt − a·dt²/2 before v drops, so the arc holds at any
		/// frame rate. Translate here moves along the object's local axes while the checks read
		/// world y.
		/// </summary>
		public static IEnumerator SingleDrop2D(this GameObject obj, float absAcceleration, float peakY, float speedX, float speedZ, float groundY)
		{
			float startPosY = obj.transform.position.y;

			// Only logs: a start equal to the peak gives zero launch speed and a straight fall,
			// and a start above it makes the square root NaN.
			if (startPosY >= peakY)
			{
				D.Error("[ERROR]GeneralExtensions->SingleDrop2D: peakY " + peakY + " must better than start pos Y" + startPosY);
			}
			
			float speedY = Mathf.Sqrt(2 * absAcceleration * (peakY - startPosY));

			float deltaDistY = peakY;
			while (true)
			{
				float deltaTime = Time.deltaTime;

				deltaDistY = speedY * deltaTime - absAcceleration * deltaTime * deltaTime / 2;

				// Clamps the last step so the object stops exactly on groundY; the loop ends after
				// the following yield.
				if (obj.transform.position.y + deltaDistY <= groundY)
				{
					deltaDistY = groundY - obj.transform.position.y;
				}
				
				obj.transform.Translate(speedX * deltaTime, deltaDistY, speedZ * deltaTime);

				speedY -= absAcceleration * deltaTime;

				yield return null;
				
				if (obj.transform.position.y <= groundY)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Same arc as SingleDrop2D, but heights are read from localPosition while the move is in
		/// world space. It lands exactly on groundY only when the parent neither scales nor
		/// rotates. It advances once per fixed update and has no check of start against peak.
		/// </summary>
		public static IEnumerator SingleDrop2DLocal(this GameObject obj, float absAcceleration, float peakY, float speedX, float speedZ, float groundY)
		{
			float startPosY = obj.transform.localPosition.y;

			float speedY = Mathf.Sqrt(2 * absAcceleration * (peakY - startPosY));

			float deltaDistY = peakY;
			while (true)
			{
				float deltaTime = Time.deltaTime;

				deltaDistY = speedY * deltaTime - absAcceleration * deltaTime * deltaTime / 2;

				if (obj.transform.localPosition.y + deltaDistY <= groundY)
				{
					deltaDistY = groundY - obj.transform.localPosition.y;
				}
				
				obj.transform.Translate(speedX * deltaTime, deltaDistY, speedZ * deltaTime, Space.World);

				speedY -= absAcceleration * deltaTime;

				yield return new WaitForFixedUpdate();
				
				if (obj.transform.localPosition.y <= groundY)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Requires children named "0" to n−1, each carrying a UIWidget. Row width is every child's
		/// width plus the gaps. The row pivot sets the start x: Left 0, Right −width, Center
		/// −width/2, and any other pivot starts at 0. Each child is then placed so its left edge
		/// meets the running x, whatever its own pivot. Example: widths 100 and 50, interval 10,
		/// Center: start −80, first child left-pivoted at −80, second centered at 30+25 = 55.
		/// </summary>
		public static void FormatLine(this GameObject parentObject, UIWidget.Pivot pivot, float interval)
		{
			if (parentObject == null)
			{
				return;
			}
			int childCount = parentObject.transform.childCount;
			
			float lineWidth = (childCount - 1) * interval;
			for (int i = 0; i < childCount; ++i)
			{
				lineWidth += NGUIMath.CalculateRelativeWidgetBounds(parentObject.transform, parentObject.transform.Find(i.ToString()), true).extents.x * 2;
			}
			float currentX = 0;
			if (pivot == UIWidget.Pivot.Left)
			{
				currentX = 0;
			}
			else if(pivot == UIWidget.Pivot.Right)
			{
				currentX = -lineWidth;
			}
			else if(pivot == UIWidget.Pivot.Center)
			{
				currentX = -lineWidth/2;
			}

			for (int i = 0; i < childCount; ++i)
			{
				Transform currentTransform = parentObject.transform.Find(i.ToString());
				float newX = 0;
				float width = NGUIMath.CalculateRelativeWidgetBounds(parentObject.transform, parentObject.transform.Find(i.ToString())).extents.x * 2;
				UIWidget.Pivot currentPivot = currentTransform.gameObject.GetComponent<UIWidget>().pivot;

				if(currentPivot == UIWidget.Pivot.Left || currentPivot == UIWidget.Pivot.BottomLeft || currentPivot == UIWidget.Pivot.TopLeft)
				{
					newX = currentX;
				}
				else if(currentPivot == UIWidget.Pivot.Right || currentPivot == UIWidget.Pivot.BottomRight || currentPivot == UIWidget.Pivot.TopRight)
				{
					newX = currentX + width;
				}
				else if(currentPivot == UIWidget.Pivot.Center || currentPivot == UIWidget.Pivot.Top || currentPivot == UIWidget.Pivot.Bottom)
				{
					newX = currentX + width/2;
				}

				currentTransform.localPosition = new Vector3(newX, currentTransform.localPosition.y, currentTransform.localPosition.z);

				currentX += width + interval;
			}
		}

		/// <summary>
		/// Moves at least one unit per frame so small speeds still progress, and truncation slows
		/// large ones. Example: 0 to 100 over 1 s at 60 fps gives 1.67 per frame, truncated to 1,
		/// so it takes about 100 frames. Equal amounts leave the label untouched.
		/// </summary>
		public static IEnumerator LerpNumber(this UILabel label, int fromAmount, int targetAmount, float duration = 1.0f)
		{
			if(fromAmount == targetAmount)
			{
				yield break;
			}

			bool isDone = false;

			int diff = targetAmount - fromAmount;
			float speed = diff/duration;
			int current = fromAmount;

			while (!isDone)
			{
				int delta;
				if (targetAmount > fromAmount)
				{
					delta = (int)Mathf.Clamp(speed * Time.deltaTime, 1.0f, Int32.MaxValue);
				}
				else
				{
					delta = (int)Mathf.Clamp(speed * Time.deltaTime, Int32.MinValue, -1.0f);
				}
				current += delta;

				// The equal case exited earlier, so this picks counting down when the target is
				// lower and up otherwise.
				isDone = (targetAmount <= fromAmount ? current <= targetAmount : current >= targetAmount);

				if(isDone == true)
				{
					break;
				}

				// Thousands separators follow the current culture; the frame that reaches the
				// target skips this and the exact target is written after the loop.
				label.text = string.Format("{0:#,0}", current);

				yield return null;
			}

			label.text = string.Format("{0:#,0}", targetAmount);
		}

		public static void TweenAllAlpha(this GameObject go, float alpha, float tweenDuration)
		{
			// Tween all object alpha to target alpha
			UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();

			if (widgets == null)
			{
				return;
			}

			for (int i = 0; i < widgets.Length; ++i)
			{
				UIWidget widget = widgets[i];
				// Red, green and blue are taken at call time and each widget gets its own
				// eased-out tween toward the new alpha.
				Color c = new Color(widget.color.r, widget.color.g, widget.color.b, alpha);
				TweenColor tween = TweenColor.Begin(widget.gameObject, tweenDuration, c);
				tween.method = UITweener.Method.EaseOut;
			}
		}
	}
}
