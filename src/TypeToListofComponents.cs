/*
 * Concrete [Serializable] subclasses that close the SharedCore serializable containers over the
 * key and value types held in ContentAssistant's serialized fields: names to categories, types to
 * named resources, and the chip, block and under tables.
 */
using System;
using System.Collections.Generic;
using SharedCore;

[Serializable]
public class StringToCatergoryType : SerializableDictionary<string, ResourceCategory>
{
}


[Serializable]
public class TypeToListOfComponents : SerializableValue<Dictionary<Type, List<KeyValuePair<string, ResourceCategory>>>>
{
}

[Serializable]
public class StringToChip : SerializableDictionary<string, Chip>
{
}

[Serializable]
public class IntToChip : SerializableDictionary<int, Chip>
{
}

[Serializable]
public class StringToBlock : SerializableDictionary<string, IBlock>
{
}

[Serializable]
public class StringToUnder : SerializableDictionary<string, Under>
{
}
