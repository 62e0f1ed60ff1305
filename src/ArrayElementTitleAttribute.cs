using UnityEngine;

/// <summary>
/// Inspector hint: each element of the marked array is titled by the value of its field named
/// ElementTitleField.
/// </summary>
public class ArrayElementTitleAttribute : PropertyAttribute
{
    public readonly string ElementTitleField;

    public ArrayElementTitleAttribute(string elementTitleField)
    {
        ElementTitleField = elementTitleField;
    }
}
