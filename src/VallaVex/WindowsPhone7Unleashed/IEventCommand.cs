/*
 * An ICommand that also exposes a read-only event name string.
 */
using System.Windows.Input;

namespace VallaVex.WindowsPhone7Unleashed
{
	public interface IEventCommand : ICommand
	{
		string EventName { get; }
	}

}
