/*
 * Holds process-wide game flags and data-sheet and promo-asset version numbers as static
 * properties. The static constructor resets them to idle, with every other flag false and every
 * version 0. The two current versions persist to an encrypted file in LocalPath.DataPath:
 * SaveVersionInfo writes them and LoadVersionInfo reads them back. SaveVersionInfo does not write
 * the Target versions.
 */
using System;
using System.IO;
using EvbeDor;

public static class GameStatus
{
    public static bool IdleInGame { get; set; }
    public static bool LoadingScene { get; set; }
    public static bool ConnectingFacebook { get; set; }
    public static bool InAppPurchasing { get; set; }
    public static bool ShowingInterstitial { get; set; }
    public static bool RatingApp { get; set; }
    public static bool ShowingPopup { get; set; }

    public static int DataSheetVersion {get; set;}
    public static int PromoAssetsVersion {get; set;}
    public static int TargetDataSheetVersion {get; set;}
    public static int TargetPromoAssetsVersion { get; set; }
    public static int TargetLocalizationVersion { get; set; }

    static GameStatus()
    {
        IdleInGame = true;
        LoadingScene = false;
        ConnectingFacebook = false;
        InAppPurchasing = false;
        ShowingInterstitial = false;
        RatingApp = false;
        ShowingPopup = false;
        DataSheetVersion = 0;
        PromoAssetsVersion = 0;
        TargetDataSheetVersion = 0;
        TargetPromoAssetsVersion = 0;
        TargetLocalizationVersion = 0;
    }

    public static void LoadVersionInfo()
    {
        if(EvbeDorUtilities.CheckForExists(LocalPath.DataPath, EvbeDorConstants.VersionInfoFileName))
        {

            #region Reading the version file
            try
            {
                string decryptContent = UnityExtensions.EncryptionExtensions.Decrypt(File.ReadAllText(LocalPath.DataPath + EvbeDorConstants.VersionInfoFileName));

                // A file that decrypts to nothing is deleted, and the versions keep their current
                // values.
                if (decryptContent == string.Empty)
                {
                    File.Delete(LocalPath.DataPath + EvbeDorConstants.VersionInfoFileName);
                    return;
                }

                // The saved form is "<data>_<promo>", so "12_5" sets DataSheetVersion to 12 and
                // PromoAssetsVersion to 5. A missing part or a non-number throws, and the empty
                // catch swallows it, possibly after DataSheetVersion was already set.
                string[] strList = decryptContent.Trim().Split('_');

                DataSheetVersion = int.Parse(strList[0]);
                PromoAssetsVersion = int.Parse(strList[1]);
            }
            #endregion
            catch
            {
            }
        }
    }

    public static void SaveVersionInfo()
    {
        Directory.CreateDirectory(LocalPath.DataPath);

        StreamWriter streamWriter = File.CreateText(LocalPath.DataPath + EvbeDorConstants.VersionInfoFileName);
        string saveData = string.Format("{0}_{1}", DataSheetVersion, PromoAssetsVersion);
        streamWriter.Write(UnityExtensions.EncryptionExtensions.Encrypt(saveData));
        streamWriter.Close();
    }
}
