namespace SyleRex.TG.Config.Context
{
	/// <summary>
	/// One declared context: Attribute and Method entries need a TGContext method or a profile field.
	/// </summary>
	public class ContextModel
	{
		public string Path;
		public ContextEntryType EntryType;
		public ContextValueType DataType;
	}
}
