namespace SyleRex.TG.Mediator.Config
{
	/// <summary>
	/// How a bundle's config.json is served: CompressedJSON may come gzip-compressed.
	/// </summary>
	public enum TGBundleType
	{
		CompressedJSON = 3,
	}
}
