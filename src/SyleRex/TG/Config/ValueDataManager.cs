using System.Collections.Generic;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Mediator.Config;

namespace SyleRex.TG.Config
{
	/// <summary>
	/// Values by path; where a path is held twice, the first added wins.
	/// </summary>
	public class ValueDataManager
	{
		private readonly List<ConfigurationValueData> values;

		public ValueDataManager(List<ConfigurationValueData> values)
		{
			this.values = values;
		}

		public ConfigurationData Get(string path)
		{
			ConfigurationValueData data = values.Find(v => v.Path == path);
			return data != null ? data.Data : null;
		}

		public void Add(IEnumerable<ConfigurationValueData> data)
		{
			values.AddRange(data);
		}

		public void Remove(int itemId)
		{
			values.RemoveAll(v => v.ItemId == itemId);
		}

		public void Clear()
		{
			values.Clear();
		}
	}
}
