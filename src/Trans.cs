/*
 * Resolves a translation token to display text from the current language list, falling back to the
 * English set for non-English settings and caching any fallback hit. Unknown tokens come back
 * wrapped in exclamation marks, e.g. "save" becomes "!save!".
 */
using System.Linq;
using System.Web;

/// <summary>
/// Summary description for translation
/// </summary>
public static class Trans
{   
    public static string T(string Token)
    {

        TranslationsTranslationSetTranslation t = CMSConfiguration.TranslationsList.FirstOrDefault(p => p.Token == Token);
        if (t != null)
        {
            return t.Value;
        }
        else
        {
            //load fallback
            if (Settings.Language!="English") {
                TranslationsTranslationSetTranslation[] tFallback = CMSConfiguration.Translations.TranslationSet.First(p => p.Name == "English").Translation;
                t = tFallback.FirstOrDefault(p => p.Token == Token);
                if (t != null)
                {
                    TranslationsTranslationSetTranslation tSave = new TranslationsTranslationSetTranslation();
                    tSave.Token = Token;
                    tSave.Value = t.Value;
                    // Appending a copy lets the next call for this token return from the first
                    // lookup without searching the English set again.
                    CMSConfiguration.TranslationsList.Add(tSave);
                    return tSave.Value;
                }
            }       
        }
        
        return "!"+Token+"!";
    }
}
