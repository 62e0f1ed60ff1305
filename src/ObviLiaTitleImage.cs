/*
 * Loader subclass that keeps the decoded texture in a static field shared by all instances. With
 * IsCleanItself false, the texture is decoded once and reused; otherwise the reference is dropped
 * after each use and the sprite is cleared on disable.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ObviLiaTitleImage : JpegImageLoader
{
    private static Texture2D _texture;

    public bool IsCleanItself = true;
    
	void OnDisable()
	{
        if (IsCleanItself)
            CleanUp();
    }

    protected override void LoadTexture()
    {
        if (_texture == null)
        {
            _texture = new Texture2D(2, 2, TextureFormat.RGB24, false);
            _texture.LoadImage(imageAsset.bytes);
        }

        SetTexture(_texture);

        if (IsCleanItself)
            _texture = null;
    }
}
