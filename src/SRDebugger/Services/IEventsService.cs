/*
 * Contract for a service that holds option definitions and accepts objects to scan.
 */
using System.Collections.Generic;
using SRDebugger.Internal;

namespace SRDebugger.Services
{
	public interface IEventsService
	{
		ICollection<OptionDefinition> Options { get; }

		void Scan(object obj);
	}
}
