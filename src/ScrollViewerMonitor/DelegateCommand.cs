using System;
using System.Windows.Input;

namespace ScrollViewerMonitor
{
	/// <summary>
	/// An ICommand that runs the given action with the command parameter. It can always run.
	/// </summary>
	public class DelegateCommand : ICommand
	{
		private readonly Action<object> execute;

		public DelegateCommand(Action<object> execute)
		{
			this.execute = execute;
		}

		/// <summary>
		/// Never raised, since CanExecute never changes.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			execute(parameter);
		}
	}
}
