/*
 * Fills a titled Dropdown with options and reports the chosen one through a ref argument. The
 * other entry point takes the options from the resource names in a ContentAssistant category.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TutorialDropdown : MonoBehaviour
{
    public Text title;
    public Dropdown field;

    public void Initialize(string titleString, ref string selectedOption, List<string> options)
    {
        title.text = titleString;
        field.ClearOptions();
        field.AddOptions(options);
        // IndexOf gives -1 for a missing option, and the Max clamps it to the first option. With
        // options ["A","B"] and "C" passed in, the caller's string becomes "A".
        field.value = Mathf.Max(0, options.IndexOf(selectedOption));
        // With no options the caller's value is left as it was.
        if (field.options.Count > 0)
            selectedOption = field.options[field.value].text;
    }

    public void ContentAssistantInitialize(string titleString, ref string selectedOption, string category)
    {
        Initialize(titleString, ref selectedOption, MonoService<ContentAssistant>.Instance.GetResourceNamesByCategory(category).ToList());
    }
}
