/*
 * Fills a shop popup for one boost each time it is enabled. OnEnable copies the boost type,
 * character and sprite that BoostUIItem left in its static Shop fields, and UpdateView then does
 * three things: it swaps every listed icon image to that sprite, configures each package button
 * with a price and amount, and points the title and description at localization terms. Price lists
 * and localization keys are set up per boost in inspector lists and matched by the Boost value.
 * Because the data comes from static fields, BoostUIItem must set them before this page is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boosts;
using I2.Loc;
using static TBCharacter;
using UnityEngine;
using UnityEngine.UI;

public class BoostShopPopup : CPanel, ICpanelParametric
{
    /// <summary>
    /// Snapshot of BoostUIItem's static shop fields, taken in OnEnable and read by every Set
    /// method.
    /// </summary>
    private Boost _boostType;
    private ECharacter _boostColor;
    private Sprite _boostIcon;

    public Image[] BoostIconImagesToSwap;
    public List<BoostPackage> PackagesUIObjects;
    public List<PackageData> PackagePricesAndValues;

    public Localize Title;
    public Localize Description;

    [Serializable]
    public struct BoostLocalization
    {
        public Boost Boost;
        public string LocKey;
    }

    public List<BoostLocalization> TitleLocalization;
    public List<BoostLocalization> DescriptionLocalization;

    [Serializable]
    public struct PackageData
    {
        public Boost Boost;
        public List<PriceAndAmount> Prices;
    }

    [Serializable]
    public struct PriceAndAmount
    {
        public int Price;
        public int Amount;
    }

    public void ShowScreen(params object[] input)
    {
        if (input.Length >= 3)
        {
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _boostType = BoostUIItem.ShopBoostType;
        _boostColor = BoostUIItem.ShopBoostCharacter;
        _boostIcon = BoostUIItem.ShopBoostSprite;

        UpdateView();
    }

    public void UpdateView()
    {
        SetIcons();
        SetPackages();
        SetLocalization();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    public void SetIcons()
    {
        foreach (var imageObject in BoostIconImagesToSwap)
        {
            imageObject.sprite = _boostIcon;
        }
    }

    public void SetLocalization()
    {
        BoostLocalization TitleLoc =
            TitleLocalization.Find(delegate(BoostLocalization k) { return k.Boost == _boostType; });

        BoostLocalization DescriptionLoc = DescriptionLocalization.Find(
            delegate(BoostLocalization k) { return k.Boost == _boostType; });

        Title.SetTerm(TitleLoc.LocKey, null);
        Description.SetTerm(DescriptionLoc.LocKey, null);
    }

    public void SetPackages()
    {
        List<PriceAndAmount> prices = PackagePricesAndValues.Find(delegate(PackageData b) { return b.Boost == _boostType; })
            .Prices;

        if (prices.Count != PackagesUIObjects.Count)
        {
            Log.Error("PackagePricesAndValues.Count != PackagesUIObjects.Count fix BoostShop Screen!");
        }

        // Price entry i drives package UI object i, so both lists share one order; with three
        // prices, objects 0, 1 and 2 each get one price and amount.
        for (int i = 0; i < prices.Count; i++)
        {
            PackagesUIObjects[i].SetPackage(prices[i].Price, prices[i].Amount, _boostIcon, _boostType, _boostColor);
        }
    }

    public void CloseScreen()
    {
        MonoService<UIAssistant>.Instance.HideCurrentPage();
    }
}
