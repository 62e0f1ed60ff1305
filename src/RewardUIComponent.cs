/*
 * Holds the UI for one reward type. It formats an amount by applying one arithmetic operation to
 * it and then placing the result into a format string.
 */
using System;
using UnityEngine;
using TMPro;

[Serializable]
public class RewardUIComponent
{
    public RewardType Type;
    public GameObject UIElements;
    public TextMeshProUGUI AmountCounter;
    public AmountConversionOperater ConversionOperater;
    public int ConversionOperand;
    public string AmountDisplayString = "{0}";

    public enum AmountConversionOperater
    {
        None,
        Divide,
        Multiply,
        Add,
        Subtract
    }

    public virtual void SetAmount(int amount)
    {
        AmountCounter.text = GetAmountFormated(amount);
    }

    /// <summary>
    /// Uses integer arithmetic: Divide by 100 turns 250 into 2, and an operand of 0 leaves the
    /// amount unchanged. An empty format string is reset to "{0}", which also applies to later
    /// calls. For example, 250 with Add 5 reads "255".
    /// </summary>
    public virtual string GetAmountFormated(int amount)
    {
        switch (ConversionOperater)
        {
            case AmountConversionOperater.Add:
                amount += ConversionOperand;
                break;
            case AmountConversionOperater.Subtract:
                amount -= ConversionOperand;
                break;
            case AmountConversionOperater.Divide:
                if (ConversionOperand != 0)
                {
                    amount /= ConversionOperand;
                }

                break;
            case AmountConversionOperater.Multiply:
                amount *= ConversionOperand;
                break;
        }

        if (string.IsNullOrEmpty(AmountDisplayString))
        {
            AmountDisplayString = "{0}";
        }

        return string.Format(AmountDisplayString, amount);
    }
}
