namespace IniParser.Model
{
    /// <summary>
    /// The studio's addition to the ini-parser model: a key added together with its comment.
    /// </summary>
    public static class KeyDataCollectionExtensions
    {
        public static bool AddKey(this KeyDataCollection keys, string keyName, string keyValue, string comment)
        {
            if (!keys.AddKey(keyName, keyValue))
                return false;
            if (comment != null)
                keys.GetKeyData(keyName).Comments.Add(comment);
            return true;
        }
    }
}
