using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;


///-----------------------------------------------------
/// A BundleComponent to include within prefabs carrying additional fonts that
/// - on Init loads specified fonts from the asset bundle associated with the prefab and
///   attaches them to the TBLocalizationAssistant (which in turn attaches them to localized components)
///-----------------------------------------------------
public class AdditionalFontLoader_TextMeshPro : BundleComponent
{
    /// <summary>
    /// Associations between languages and additional fonts to be loaded for them
    /// </summary>
    public TBLocalizationAssistant.LanguageFontAssociation[] AdditionalAssociations;

    /// <summary>
    /// Set only when the assistant is a TBLocalizationAssistant, so OnDisable unloads only what was
    /// actually loaded.
    /// </summary>
    protected TBLocalizationAssistant _localizationAssistant;

    //-----------------------------------------------------
    /// Remove the associations from the localization assistant if this object is unloaded, so localized objects don't try using the unloaded assets
    //-----------------------------------------------------
    void OnDisable()
    {
        UnloadFontsFromLocalizationAssistant();
    }

    //-----------------------------------------------------
    /// Begin a coroutine to load the fonts and add them to the localization assistant
    //-----------------------------------------------------
    public override void Init(string id, AssetBundle bundle)
    {
        base.Init(id, bundle);

        if ((AdditionalAssociations != null) && (AdditionalAssociations.Length > 0))
        {
            // One flag per association; the coroutine waits until every load callback has set its
            // flag.
            List<ReferenceValue<bool>> assetsLoaded = new List<ReferenceValue<bool>>();
            foreach (TBLocalizationAssistant.LanguageFontAssociation association in AdditionalAssociations)
            {
                association.Bundle = MyAssetBundle;
                // Each iteration captures its own flag and association, so every callback marks
                // only its own entry.
                ReferenceValue<bool> refBool = new ReferenceValue<bool>(false);
                assetsLoaded.Add(refBool);
                //-----------------------------------------------------
                /// anonymous-method style callback to receive loaded assets 
                //-----------------------------------------------------
                MonoService<AssetBundleHelper>.Instance.LoadSingleAssetAsync<TMPro.TMP_FontAsset>(MyAssetBundle, association.FontName, (AssetBundleHelper.LoadResult result) =>
                {
                    // `as` yields null when the asset is not a TMP_FontAsset. The flag is still
                    // set, so the wait still ends.
                    association.FontAsset = result.request.asset as TMPro.TMP_FontAsset;
                    refBool.Value = true;
                });
            }
           
            // The coroutine stops if this GameObject is deactivated before the fonts arrive.
            StartCoroutine(LoadFontsIntoLocalizationAssistant(assetsLoaded));
        }
    }

    //-----------------------------------------------------
    /// Wait until all assets are loaded, then attach the language/font associations
    //-----------------------------------------------------
    protected IEnumerator LoadFontsIntoLocalizationAssistant(List<ReferenceValue<bool>> assetsLoaded)
    {
        // Checked once per frame: the localization service must exist and every font load must
        // have called back.
        while (!MonoService<LocalizationAssistant>.HasInstance() || assetsLoaded.Any(val => !val.Value))
        {
            yield return null;
        }

        _localizationAssistant = MonoService<LocalizationAssistant>.Instance as TBLocalizationAssistant;
        if (!_localizationAssistant)
        {
            Log.Error("Incorrect localization assistant type; could not load additional fonts for use");
            yield break;
        }

        _localizationAssistant.LoadAuxiliaryLanguageFontAssociations(AdditionalAssociations, true);
    }

    //-----------------------------------------------------
    //	Detach from Localization assistant
    //-----------------------------------------------------
    protected void UnloadFontsFromLocalizationAssistant()
    {
        if (_localizationAssistant)
        {
            _localizationAssistant.UnloadLanguageFontAssociations(AdditionalAssociations, false);
        }
    }
}
