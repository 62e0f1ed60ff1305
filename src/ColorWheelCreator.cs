/*
 * Builds a colour wheel from pooled slice sprites under a holder created in Awake: one slice
 * tinted per colour, followed by one black jackpot slice. The slice item is picked by a name that
 * ends in the total slice count, and slice i is rotated clockwise by i times 360 over that count.
 * DestroyWheel removes the slices and overwrites the holder rotation left by spinning.
 * ColorWheelMinigame spins the holder and reads perSliceAngle to aim at a slice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;

/// <summary>
/// story progression component: builds the color wheel, one slice per chip color plus a jackpot slice
/// </summary>
public class ColorWheelCreator : MonoBehaviour
{
    [HideInInspector]
    public GameObject holder;
    
    public bool autoCreate = false;
    
    /// <summary>
    /// Set by CreateWheel: 4 colours give 5 pieces and 72 degrees, so slices sit at 0, -72, -144,
    /// -216 and the jackpot at -288.
    /// </summary>
    public float perSliceAngle = 0;
    
    void Awake()
    {
        // Created in Awake so it exists before Start or any CreateWheel call; rotating it turns
        // every slice together.
        holder = new GameObject();
        holder.name = "ColorWheelHolder";

        holder.transform.parent = this.transform;
        holder.transform.localPosition = Vector3.zero;
    }

    public void Start()
    {
        if (autoCreate)
        {
            // Auto-creation uses every colour in Chip.colors, in that order.
            CreateWheel(Chip.colors.ToList());
        }
    }
    
    public void CreateWheel(List<ChipColor> availableColors)
    {
        int pieces = availableColors.Count+1;
     
        perSliceAngle = 360f/pieces;
        
           
        for (int i=0; i < availableColors.Count; i++)
        {
            var spriteObj = MonoService<ContentAssistant>.Instance.GetItem("ColorWheelSlice"+pieces, this.transform.position, Quaternion.Euler(0f,0f,(perSliceAngle*i)*-1));
            spriteObj.GetComponent<SpriteRenderer>().color = getColorForChip(availableColors[i]);
            spriteObj.transform.parent = holder.transform;
        }
        
        //create jackpot slot which will always be in there
        var jackpot = MonoService<ContentAssistant>.Instance.GetItem("ColorWheelSlice"+pieces, this.transform.position, Quaternion.Euler(0f, 0f, (perSliceAngle*availableColors.Count) * -1));
        jackpot.transform.parent = holder.transform;
        jackpot.GetComponent<SpriteRenderer>().color = Color.black;
    }

    public void DestroyWheel()
    {
        foreach (Transform slice in holder.transform)
        {
           // Unity defers Destroy to the end of the frame, so removing children while iterating
           // the transform is allowed here.
           Destroy(slice.gameObject);
        }
        holder.transform.rotation = new Quaternion(0f,0f,0f,0f);
    }
    
    /// <summary>
    /// Colours without a case, like White, map to white.
    /// </summary>
    private Color getColorForChip(ChipColor Color)
    {
        
        UnityEngine.Color c;
        switch (Color)
        {
            default:
                c = UnityEngine.Color.white;
                break;
            case ChipColor.Red:
                c = UnityEngine.Color.red;
                break;
            case ChipColor.Green:
                c = UnityEngine.Color.green;
                break;
            case ChipColor.Blue:
                c = UnityEngine.Color.blue;
                break;
            case ChipColor.Yellow:
                c = UnityEngine.Color.yellow;
                break;
            case ChipColor.Purple:
                c = new UnityEngine.Color(0.5f, 0f, 0.5f);
                break;
            case ChipColor.Orange:
                c = new UnityEngine.Color(1f, 0.5f, 0f);
                break;
            case ChipColor.Black:
                c = UnityEngine.Color.black;
                break;
            case ChipColor.White:
                c = UnityEngine.Color.white;
                break;
        }
    

        return c;
    }
}
