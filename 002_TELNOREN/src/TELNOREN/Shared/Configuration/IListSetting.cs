/*
 * A named setting that holds a sequence of further named settings.
 */
using System.Collections.Generic;

namespace TELNOREN.Shared.Configuration
{
	public interface IListSetting : INamedSetting
	{
		IEnumerable<INamedSetting> Items { get; }
	}
}
