using System.Collections;
using System.Collections.Generic;

using SharedCore;

/// <summary>
/// Localization assistant base service,
/// to be implemented for a particular client
/// </summary>
public class LocalizationAssistant : MonoService<LocalizationAssistant> 
{
    /// <summary>
    /// The base returns empty text and HasKey returns false, so nothing is translated until a
    /// subclass overrides these.
    /// </summary>
    public virtual string GetLocalized(string key)
    {
        return string.Empty;
    }

    public virtual IEnumerator Localize()
    {
        yield return null;
    }

    public virtual void ResetLocalization()
    {
        // dummy
    }

    public virtual void SetLocalizationLanguage(string languageCode)
    {
        // dummy
    }

    public virtual bool HasKey(string key)
    {
        return false;
    }
}
