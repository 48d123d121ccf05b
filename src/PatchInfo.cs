/// <summary>
/// PatchInfo is a plain record of one file: its name, checksum text and size in bytes. It is filled
/// either by the three-argument constructor or field by field after the parameterless one, which
/// leaves the strings null and the size 0. FontManager, in the same file, turns a font name and a
/// Language into a resource path under PriritraConstant.FONT_DIRECTORY and into a suffixed font
/// name. Both are built by string concatenation, with no check that the result exists.
/// </summary>
public sealed class PatchInfo
{
    #region variables

    /// <summary>	
    /// file name
    /// </summary>
    public string filename;

    /// <summary>	
    /// md5sum string
    /// </summary>
    public string checksum;

    /// <summary>	
    /// file size bytes
    /// </summary>
    public long filesize;

    #endregion

    #region public_Setting_Method_List
    /// <summary>
    /// init variables
    /// </summary>
    public PatchInfo(string name, string check_sum, long size)
    {
        this.filename	= name;
        this.checksum	= check_sum;
        this.filesize	= size;
    }

    public PatchInfo() { }

    #endregion
}
public class FontManager 
{
	/// <summary>
	/// When passed to GetFontPath or GetFontName, a value becomes a folder name and a font-name
	/// stem unchanged, including its case.
	/// </summary>
	public static readonly string BERLIN_BOLD = "Berlin_Bold";
	public static readonly string BERLIN_BOLD_ORANGE = "Berlin_Orange_Bold";
	public static readonly string BERLIN_BOLD_ORANGE_THIN_HEIGHT = "Berlin_Orange_Thin";
	public static readonly string BERLIN_NO_OUTLINE = "Berlin_No_Outline";
	public static readonly string BERLIN_SANS_DEMIBOLD = "Berlin_Sans_FB_DemiBold";
    public static readonly string BERLIN_REGULAR_WHITE = "Berlin_Reg_White";
    public static readonly string VERDANA_NUMBER = "Verdana";
	public static readonly string BERLIN_SANS_DEMIBOLD_QUEST = "Berlin_Sans_FB_DemiBold_Quest";
	public static readonly string BERLIN_SANS_DEMIBOLD_YELLOW = "Berlin_Sans_FB_DemiBold_Yellow";
	public static readonly string BERLIN_SANS_DEMIBOLD_ORANGE = "Berlin_Sans_FB_DemiBold_Orange";

	public static readonly string BERLIN_SANS_FB_DEMI_SHADOW = "berlin_sans_FB_demi_shadow";
	public static readonly string BERLIN_SANS_FB_DEMI_TRANSPARENT = "berlin_sans_FB_demi_transparent";
	public static readonly string BERLIN_BUTTON_RED_NORMAL = "Berlin_Button_Red_Normal";
	public static readonly string BERLIN_BUTTON_RED_PRESSED = "Berlin_Button_Red_Pressed";
	public static readonly string BERLIN_BUTTON_TITLE_FONT = "berlin_sans_FB_demi_outline";
	public static readonly string BERLIN_SANS_FB = "berlin_sans_FB";
	public static readonly string BERLIN_SANS_DEMI = "berlin_sans_FB_demi";
    public static readonly string BERLIN_LIGHTBROWN = "Berlin_Lightbrown";
    public static readonly string BERLIN_DARKBROWN = "Berlin_Darkbrown";
    public static readonly string Berlin_Sans_Demi_Bold = "Berlin_Sans_Demi_Bold";
    public static readonly string Berlin_Sans_Regular = "Berlin_Sans_Regular";
    public static readonly string Berlin_Sans_Regular_Orange = "Berlin_Sans_Regular_Orange";

	public static string GetRootFontPath(string nameOfFont)
	{
		return PriritraConstant.FONT_DIRECTORY + nameOfFont;
	}

	public static string GetGenericFontPath(string fontFolderName)
	{
		return PriritraConstant.FONT_DIRECTORY + "English";
	}

	public static string GetFontPath(string nameOfFont, Language fontLanguage = Language.DEFAULT)
	{
		// DEFAULT, ENGLISH, PORTUGUESE and FRENCH get the English subfolder. The final return
		// gives the same path, so every language other than JAPANESE ends up there too.
		if(fontLanguage == Language.DEFAULT || fontLanguage == Language.ENGLISH ||
			fontLanguage == Language.PORTUGUESE || fontLanguage == Language.FRENCH)
		{
			return PriritraConstant.FONT_DIRECTORY + nameOfFont + "/English";
		}
        
        if(fontLanguage == Language.JAPANESE)
        {
			// In Japanese, these four variants share the Berlin_Orange_Bold folder. For example,
			// GetFontPath(BERLIN_SANS_DEMIBOLD_YELLOW, Language.JAPANESE) gives FONT_DIRECTORY +
			// "Berlin_Orange_Bold/Japanese". GetFontName checks the same four names, so the path
			// and the name stay paired.
			if(nameOfFont.Equals(BERLIN_SANS_DEMIBOLD_QUEST) || nameOfFont.Equals(BERLIN_SANS_DEMIBOLD_YELLOW) || 
				nameOfFont.Equals(BERLIN_SANS_DEMIBOLD_ORANGE) || nameOfFont.Equals(BERLIN_BOLD_ORANGE_THIN_HEIGHT))
			{
				return PriritraConstant.FONT_DIRECTORY + BERLIN_BOLD_ORANGE + "/Japanese";
			}
            return PriritraConstant.FONT_DIRECTORY + nameOfFont + "/Japanese";
        }

        return PriritraConstant.FONT_DIRECTORY + nameOfFont + "/English";
	}

	public static string GetFontName(string nameOfFont, Language fontLanguage = Language.DEFAULT)
	{
		if(fontLanguage == Language.DEFAULT || fontLanguage == Language.ENGLISH ||
			fontLanguage == Language.PORTUGUESE || fontLanguage == Language.FRENCH)
		{
			// Mirrors GetFontPath with a suffix in place of a subfolder: ("Verdana", FRENCH) gives
			// "Verdana_EN", and a Japanese orange variant gives "Berlin_Orange_Bold_JP".
			return nameOfFont + "_EN";
		}

        if(fontLanguage == Language.JAPANESE)
        {
			if(nameOfFont.Equals(BERLIN_SANS_DEMIBOLD_QUEST) || nameOfFont.Equals(BERLIN_SANS_DEMIBOLD_YELLOW) || 
				nameOfFont.Equals(BERLIN_SANS_DEMIBOLD_ORANGE) || nameOfFont.Equals(BERLIN_BOLD_ORANGE_THIN_HEIGHT))
			{
				return BERLIN_BOLD_ORANGE + "_JP";
			}
            return nameOfFont + "_JP";
        }

        return nameOfFont + "_EN";
	}
}
