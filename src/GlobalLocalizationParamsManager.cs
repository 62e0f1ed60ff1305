/*
 * Resolves a localization parameter by calling a registered DinaLabel word provider first, then
 * falling back to the translated term, else logging an error and returning null.
 */
using UnityEngine;
using I2.Loc;

public class GlobalLocalizationParamsManager : ILocalizationParamsManager
{
    public string GetParameterValue(string Param)
    {
        if (DinaLabel.words.ContainsKey(Param))
        {
            return DinaLabel.words[Param].Invoke();
        }

        string translation = ScriptLocalization.Get(Param);

        if (!string.IsNullOrEmpty(translation))
        {
            return translation;
        }

        Log.Error("Parameter not mapped: " + Param);
        return null;
    }
}
