/*
 * On enable, decodes the bytes of a TextAsset into a texture and shows it on a UI Image as a
 * centred, full-rect sprite. When no Image is found, it sets the texture as the main texture of
 * this object's Renderer material instead. Subclasses override LoadTexture to change how the
 * texture is obtained and call CleanUp to drop the sprite.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Loads a jpeg image and renders it to 
// a texture as a canvas render for ugui
// or as a mesh/material rendering.

public class JpegImageLoader : MonoBehaviour
{
    public TextAsset imageAsset;
    public CanvasScaler canvasScaler;
    public RectTransform rectTransform;
    public Image titleScreenImage;
    
    // Use this for initialization
    protected virtual void OnEnable()
    {
        LoadTexture();
    }

    protected virtual void LoadTexture()
    {
        // The 2x2 size is only a placeholder; LoadImage replaces it with the decoded image's
        // dimensions.
        Texture2D tex = new Texture2D(2, 2, TextureFormat.RGB24, false);
        tex.LoadImage(imageAsset.bytes);
        SetTexture(tex);
        tex = null;
    }

    protected void SetTexture(Texture2D texture)
    {
        var image = titleScreenImage;

        if (image == null)
        {
            // Stores the looked-up Image in the field, so that CleanUp can clear its sprite later.
            image = titleScreenImage = GetComponent<Image>();
        }

        if (image != null)
        {
            image.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f, 0, SpriteMeshType.FullRect);
            image.name = imageAsset.name;
        }
        else
        {
            Renderer renderer = GetComponent<Renderer>();

            if (renderer && renderer.material)
            {
                renderer.material.mainTexture = texture;
            }
        }

    }

    protected void CleanUp()
    {
        if (titleScreenImage)
            titleScreenImage.sprite = null;
    }
}
