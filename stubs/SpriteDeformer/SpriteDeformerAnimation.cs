// Stand-in for Sprite Deformer (Medvedya.SpriteDeformerTools): the deforming sprite component keeps its sprite;
// nothing is drawn.
using UnityEngine;

namespace Medvedya.SpriteDeformerTools
{
	public class SpriteDeformerAnimation : MonoBehaviour
	{
		public Sprite sprite { get; set; }
	}
}
