/*
 * An ICommand that also exposes a read-only EventName string.
 */
using System.Windows.Input;

namespace ScrollViewerMonitor
{
	public interface IEventCommand : ICommand
	{
		string EventName { get; }
	}
}
