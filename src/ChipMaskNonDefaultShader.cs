/*
 * Swaps the shader on this object's sprite material as masking turns on or off, and on disable
 * also switches to the level's default sprite material.
 */
using UnityEngine;

public class ChipMaskNonDefaultShader : MonoBehaviour
{
    public Shader maskDisabled;
    public Shader maskEnabled;

    [Tooltip("Don't override mask enabled shader, use the shader that masking is assign for us")]
    public bool useMaskDefaultShader = false;

    public void EnableMask()
    {
		// Leaves the renderer untouched, keeping whatever shader masking assigned.
		if(useMaskDefaultShader)
			return;

		SpriteRenderer original = GetComponent<SpriteRenderer>();
		if (original)
			original.material.shader = maskEnabled;
    }

    public void DisableMask()
    {
		SpriteRenderer original = GetComponent<SpriteRenderer>();
		if (original) 
		{
			original.material.shader = maskDisabled;

			// Without a default material, the renderer keeps its current material and only a
			// warning is logged.
			if (null != Level.m.DefaultSpriteMaterial)
				original.material = Level.m.DefaultSpriteMaterial;
			else
				Debug.LogWarning("Default sprite material is Null!!!");
		}
    }
}
