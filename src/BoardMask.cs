using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// 1. Creates mask texture to texture we use for sprite mask
/// 2. Samples board for any edges and cleverly places an appropriately flipped
///     and shifted mask
/// 3. Chips inside the back of the mask are reset to default shader.
/// 4. Chips outside the mask use any custom shaders they need to have.
/// </summary>
public class BoardMask : MonoBehaviour
{
	/// <summary>
	/// Texture for sprite mask.
	/// </summary>
	[SerializeField]
	Texture2D _boardMaskTexture;

	/// <summary>
	/// The sprite mask component.
	/// </summary>
	SpriteMask _spriteMask;

	/// <summary>
	/// Board should be on the same item as this script.
	/// </summary>
	Board _board;


	/// <summary>
	/// The width of the mask texture dynamically computed based on board width.
	/// </summary>
	int _maskTextureWidth;
	/// <summary>
	/// The height of the mask texture dynamically computed based on board height
	/// </summary>
	int _maskTextureHeigth;

	bool editing = false;//for the editor every time save gets hit board does update again, need to keep board mask from removing and readding every time

	
	[Header("Global Mask properties")]

	/// <summary>
	/// Width of slot when at 100% scale.
	/// </summary>
	public int slotDefaultWidth = 32;
	/// <summary>
	/// Height of slot when at 100% scale.
	/// </summary>
	public int slotDefaultHeight = 32;

    /// <summary>
    /// The entire board width in slots.
    /// </summary>
    public int boardMaskWidth = 11;
    /// <summary>
    /// The entire board height in slots.
    /// </summary>
    public int boardMaskHeight = 12;	

	/// <summary>
	/// The mask line height, this is the height of masks that line
	/// the edges of the board. The height does not need to change
	/// the sprite will be scaled to be as wide as needed.
	/// </summary>
	public int maskLineHeight = 32;
	

	[Header("Sprite Mask properties")]
	/// <summary>
	/// The name of the sorting layer the mask should use.
	/// </summary>
	public string spriteSortingLayerName = "Chips";//shoud be same layer as chips
	/// <summary>
	/// The sortin loyer order for our mask.
	/// </summary>
	public int spriteLayerOrder = -3; //just below chips


    private Bounds _boardWorldBounds
    {
        get
        {
            return _board.GetWorldBounds( _board.Width, _board.Height );
        }
    }

	readonly int boardMaskWidthDefault = 9;
	readonly int boardMaskHeightDefault = 9;
	/// <summary>
	/// Height of one edge pattern in texture pixels. With the defaults this is 32 + 32 = 64.
	/// </summary>
	public int MaskPatternHight
	{
		get
		{
			return maskLineHeight + slotDefaultHeight;
		}
	}
	/// <summary>
	/// Initialize this instance.
	/// </summary>
	private void Awake()
    {
		// Both of these registrations happen before the board check, so they are in place even
		// when Awake returns early.
		BeginListening ();
		SharedCore.Messenger.AddListener<bool> ("EditMode", OnEditMode);
        _board = GetComponent<Board>();
        if (_board == null)
        {
            Debug.LogError("Board component missing");
            return;
        }

		// Mask Texture
		_maskTextureWidth = boardMaskWidth * slotDefaultWidth;
		// With the defaults the texture is 11 * 32 = 352 by 12 * 32 = 384 pixels. Every board is
		// padded to this size.
		_maskTextureHeigth = boardMaskHeight * slotDefaultHeight;
		InitMask();
	}
	private void OnDestroy()
	{
		// While editing, OnEditMode has already removed the board listeners. "EditMode" is removed
		// in every case because Awake always adds it.
		if(!editing)
		{
			StopListening ();
		}
		SharedCore.Messenger.RemoveListener<bool> ("EditMode", OnEditMode);

	}
	void BeginListening()
	{
		// Sprite Mask
		SharedCore.Messenger.AddListener<Board>(Board.OnBoardSettle, OnBoardSettle);
		SharedCore.Messenger.AddListener<Chip>(Board.OnChipCreateMask, OnChipCreated);
		SharedCore.Messenger.AddListener<Chip>(Board.OnChipDestroyStart, OnChipDestroyed);
		SharedCore.Messenger.AddListener<Chip>(Board.OnChipRecycle, OnChipDestroyed);
		SharedCore.Messenger.AddListener<Board>(Board.OnSpawnComplete, OnChipSpawn);
		SharedCore.Messenger.AddListener<Chip>(Board.OnChipExitSlot, OnChipDestroyed);

		SharedCore.Messenger.AddListener<Board>(Board.OnBoardChangePosition, OnUpdatePosition);
	}
	void StopListening()
	{
		SharedCore.Messenger.RemoveListener<Board>(Board.OnBoardSettle, OnBoardSettle);
		SharedCore.Messenger.RemoveListener<Chip>(Board.OnChipCreateMask, OnChipCreated);
		SharedCore.Messenger.RemoveListener<Chip>(Board.OnChipDestroyStart, OnChipDestroyed);
		SharedCore.Messenger.RemoveListener<Chip>(Board.OnChipRecycle, OnChipDestroyed);
		SharedCore.Messenger.RemoveListener<Board>(Board.OnSpawnComplete, OnChipSpawn);
		SharedCore.Messenger.RemoveListener<Chip>(Board.OnChipExitSlot, OnChipDestroyed);
		SharedCore.Messenger.RemoveListener<Board>(Board.OnBoardChangePosition, OnUpdatePosition);
	}

	void OnUpdatePosition ( Board b )
	{
		if(b == _board)
		{
			// Hidden while the board moves. It is turned back on by spawn complete or by the next
			// chip added to the mask.
			_spriteMask.enabled=false;
			UpdateBounds ();
		}
	}
	/// <summary>
	/// Lets know if in editing state
	/// do not want to remove and re add listeners every time this happens
	/// </summary>
	void OnEditMode (bool editEnabled)
	{
		// Board listeners are off during edit mode, so repeated board updates from the editor do
		// not add or remove masked chips.
		editing = editEnabled;
		// disable spritemask, so we can see the editor gizmos clearly
		_spriteMask.enabled = !editing;
		if(editing)
		{
			StopListening ();
		}
		else
		{
			BeginListening ();
		}
	}
	/// <summary>
	/// Initialize a mask texture.
	/// </summary>
	void InitMask()
	{
		// The mask starts fully white. Clamp keeps sampling at the edges from wrapping around to
		// the opposite side.
		_boardMaskTexture = new Texture2D(_maskTextureWidth, _maskTextureHeigth, TextureFormat.Alpha8, true);
		_boardMaskTexture.wrapMode = TextureWrapMode.Clamp;
		ClearMask();

		/// We now need a sprite component to use as the mask.
		GameObject maskObject = new GameObject("GlobalSpriteMask");
		maskObject.transform.parent = this.transform;
		
		_spriteMask = maskObject.gameObject.AddComponent<SpriteMask>();
		_spriteMask.type = SpriteMask.Type.Texture;

		/// Now lets set the mask sorting properties.
		Renderer renderer = _spriteMask.GetComponent<Renderer>();
		renderer.sortingLayerName = spriteSortingLayerName;
		renderer.sortingOrder = spriteLayerOrder;
		// Disable things we don't need like light and shadow interaction.
		renderer.receiveShadows = false;
		renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		// Stays off until a spawn completes or a chip is added.
		_spriteMask.enabled = false;
	}
	/// <summary>
	/// Clears the mask, filling every pixel with white.
	/// </summary>
	void ClearMask()
	{
		// The array must hold exactly width * height colours for the full-texture SetPixels
		// overload.
		Color[] fillColorArray = new Color[_maskTextureWidth*_maskTextureHeigth];
		for(int i = 0; i < fillColorArray.Length; i++)
		{
			fillColorArray[i] = Color.white;
		}
		_boardMaskTexture.SetPixels( fillColorArray );
		_boardMaskTexture.Apply();
	}



	/// <summary>
	/// Draws the edge to mask.
	/// </summary>
	/// <param name="xi">The x coordinate on the board.</param>
	/// <param name="yi">The y coordinate on the board.</param>
	/// <param name="edgeWidth">Edge width, a horizontal mask, given in mask texture pixels.</param>
	/// <param name="xOffset">X offset, since we pad out all boards to the same size, we need this to be adaptable.</param>
	public void DrawEdgeToMask(int xi, int yi, int edgeWidth, int xOffset)
	{
		// Texture rows start at the bottom, so board rows are flipped. For example, xi = 2 with
		// xOffset = 16 gives x = 80, and yi = 0 gives y = 384 - 64 - 3 = 317.
		int x = (xi+1)*slotDefaultWidth-xOffset;
		int y = _maskTextureHeigth - (yi+2)*slotDefaultHeight-3;

		// The extra 3 rows match the -3 in y. With the defaults the pattern is 64 rows high, the
		// bottom 35 transparent and the top 29 white.
		Color[] tile = GenerateMaskPattern(edgeWidth, MaskPatternHight, maskLineHeight+3);

		// The texture is not applied here, so the caller must call SaveChanges after drawing all
		// edges.
		SetMaskTile(x, y, edgeWidth, MaskPatternHight, tile, false);
	}

	/// <summary>
	/// Sets the mask tile.
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="blockWidth">Block width.</param>
	/// <param name="blockHeight">Block height.</param>
	/// <param name="tile">Tile.</param>
	/// <param name="isSaveChanges">If set to <c>true</c> is save changes.</param>
	void SetMaskTile(int x, int y, int blockWidth, int blockHeight, Color[] tile, bool isSaveChanges = true)
	{
		/// Out of range vvv
		if(y+blockHeight >= _maskTextureHeigth)
		{
			// The whole block is skipped and nothing is drawn. The check uses >=, so a block must
			// end at least one pixel inside the texture.
			Debug.LogError("y outside the texture! "+ y + " " + blockHeight + " " + _maskTextureHeigth);
			return;
		}
		/// Out of range ^^^
		if(x + blockWidth >= _maskTextureWidth)
		{
			Debug.LogError("x outside the texture! " + x + " " + blockWidth + " " + _maskTextureWidth);
			return;
		}
		_boardMaskTexture.SetPixels(x, y, blockWidth, blockHeight, tile);
		if(isSaveChanges)
		{
			SaveChanges();
		}
	}

	/// <summary>
	/// Generates the mask pattern.
	/// </summary>
	/// <returns>The mask pattern.</returns>
	/// <param name="width">Width.</param>
	/// <param name="height">Height.</param>
	/// <param name="tileCropHeight">Tile crop height.</param>
	public Color[] GenerateMaskPattern(int width, int height, int tileCropHeight)
	{
		// White with zero alpha. The cropped rows differ from the rest only in alpha.
		Color col = new Color(1f, 1f, 1f, 0f);
		Color[] tile = new Color[width*height];
		for(int i = 0; i < tile.Length; i++)
		{
			// SetPixels fills a block bottom row first, so the first tileCropHeight rows are the
			// lowest ones.
			if(i<width*tileCropHeight)
			{
				tile[i] = col;
			}
			else
			{
				tile[i] = Color.white;
			}
		}
		return tile;
	}

	/// <summary>
	/// Updates the the bounds of the sprite mask.
	/// </summary>
	public void UpdateBounds()
	{
		// Only the active board resizes the mask.
		if(_board == null || Board.Active != _board)
		{
			return;
		}
		// Example: a 9 x 9 board gives ScaleFactorY = 9/11 and ScaleFactorX = 9/12. Bounds 9 units
		// wide at Scale 1 then give a mask 9 / (9/11) = 11 units wide, which is the full padded
		// width.
		float ScaleFactorX = (float)_board.Height / (float)boardMaskHeight;
		float ScaleFactorY = (float)_board.Width / (float)boardMaskWidth;
		_spriteMask.size	= new Vector2(_boardWorldBounds.size.x / (ScaleFactorY * _board.Scale), _boardWorldBounds.size.y / (ScaleFactorX * _board.Scale));
		_spriteMask.pivot = new Vector2(0.5f, 0.45f);
	}

	/// <summary>
	/// Saves the changes and refreshes the SpriteMask.
	/// </summary>
	public void SaveChanges()
	{
		// Pixel edits are not visible until Apply uploads them, so it must run before the texture
		// is assigned.
		_boardMaskTexture.Apply();
		_spriteMask.texture = _boardMaskTexture;
		UpdateBounds();
	}
	/// <summary>
	/// Raises the board settle event, disables the mask and resets the masked chips to the default shader.
	/// </summary>
	/// <param name="b">The board that settled.</param>
	public void OnBoardSettle(Board b)
	{
		if(b != _board)
		{
			return;
		}
		_spriteMask.enabled = false;
		// SetDefaultSpriteShader does not touch maskedObjects, so iterating before Clear is fine.
		foreach(var tr in _spriteMask.maskedObjects)
		{
			SetDefaultSpriteShader(tr);
		}
		_spriteMask.maskedObjects.Clear();
	}
	/// <summary>
	/// Raises the chip spawn event for entire board.
	/// </summary>
	/// <param name="b">The board that finished spawning.</param>
	public void OnChipSpawn(Board b)
	{
		if(b != _board)
		{
			return;
		}
		_spriteMask.enabled = true;
	}



	/// <summary>
	/// Raises the chip created event.
	/// </summary>
	/// <param name="ch">The chip created.</param>
	public void OnChipCreated(Chip ch)
	{
		// Chips from other boards are ignored.
		if(ch.Board != _board)
		{
			return;
		}
		AddMaskedObject(ch.transform);
	}

	/// <summary>
	/// Raises the chip destroyed event.
	/// </summary>
	/// <param name="ch">The chip destroyed.</param>
	public void OnChipDestroyed(Chip ch)
	{
		if(ch.Board != _board)
		{
			return;
		}
		if (ch) {
			RemoveMaskedObject (ch.transform);
		}
	}
	

	/// <summary>
	/// Adds the masked object.
	/// </summary>
	/// <param name="obj">Object.</param>
	void AddMaskedObject(Transform obj)
	{
		// Duplicates are ignored. Adding a chip also re-enables the mask.
		if(!_spriteMask.maskedObjects.Contains(obj))
		{
			_spriteMask.enabled = true;
			_spriteMask.maskedObjects.Add(obj);
			_spriteMask.update();
		}
	}


	/// <summary>
	/// Removes the masked object and set it to use default sprite material
	/// </summary>
	/// <param name="obj">Object.</param>
	void RemoveMaskedObject(Transform obj)
	{
		if(_spriteMask.maskedObjects.Contains(obj))
		{
			_spriteMask.maskedObjects.Remove(obj);
			SetDefaultSpriteShader(obj);
		}
		// Runs even when the object was not in the list.
		_spriteMask.update();
	}

    /// <summary>
    /// Sets item to either to no mask version or default sprite shader
    /// </summary>
    /// <param name="item"> Item that you want to reset the shader on</param>
    public void SetDefaultSpriteShader(Transform item)
    {
        // sprites
        var sprites = item.GetComponentsInChildren<SpriteRenderer>();
        // Renderers with ChipMaskNonDefaultShader keep their material and only have masking turned
        // off. All others get the default material.
        foreach (var spr in sprites)
        {
            // does this item use a custom shader? If it does we only disable its mask
            var customChip = spr.GetComponent<ChipMaskNonDefaultShader>();
            if (customChip != null)
            {
                // just disable the custom mask
                customChip.DisableMask();
            }
            else
            {
                // When the default material is missing, the renderer keeps its current material.
                if (null != Level.m.DefaultSpriteMaterial)
                {
                    spr.material = Level.m.DefaultSpriteMaterial;
                }
                else
                {
                    Debug.LogWarning("Default sprite material is Null!!!");
                }
            }
        }

        // mesh renderers
        var meshs = item.GetComponentsInChildren<MeshRenderer>();
        foreach (var mr in meshs)
        {
            // does this item use a custom shader? If it does we only disable its mask
            var customChip = mr.GetComponent<ChipMaskNonDefaultShader>();
            if (customChip != null)
            {
                //disable masking on children
                customChip.DisableMask();
            }
            else
            {
				MaterialIdentifier mi = mr.GetComponent<MaterialIdentifier> ();
				if(mi != null)
				{
					// Matched by material name, and the first match wins. The continue skips the
					// default material.
					if(Level.m.AdditionalDefaultMaterials.Select(adm=>adm.name).Contains(mi.MaterialName))
					{
						mr.material = Level.m.AdditionalDefaultMaterials.First(adm=>adm.name == mi.MaterialName);
						continue;
					}
				}
				if (null != Level.m.DefaultSpriteMaterial)
                {
                    mr.material = Level.m.DefaultSpriteMaterial;
                }
                else
                {
                    Debug.LogWarning("Default sprite material is Null!!!");
                }
            }
        }
   }
}
