// Stand-in for deviceYearClass: rates the machine by the year its specification would have been top of the line,
// from its processor count and memory (the median of the two ratings).
using System;
using System.Linq;

namespace deviceYearClass
{
	public class YearClass
	{
		public int initYearClass()
		{
			int cores = Environment.ProcessorCount;
			long mb = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024);
			var years = new[]
			{
				cores <= 1 ? 2008 : cores <= 3 ? 2011 : 2012,
				mb <= 192 ? 2009 : mb <= 290 ? 2010 : mb <= 512 ? 2011 : mb <= 1024 ? 2012 : mb <= 1536 ? 2013 : mb <= 2048 ? 2014 : 2015,
			}.OrderBy(y => y).ToArray();
			return years[0] + (years[1] - years[0]) / 2;
		}
	}
}
