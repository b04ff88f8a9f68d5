/*
 * Wraps a DependencyPropertyChangedEventArgs in an EventArgs subclass and exposes it read-only to
 * handlers.
 */
using System;
using System.Windows;

namespace VallaVex.WindowsPhone7Unleashed
{
	public class BindingChangedEventArgs : EventArgs
	{
		public BindingChangedEventArgs (DependencyPropertyChangedEventArgs e)
		{
			EventArgs = e;
		}

		public DependencyPropertyChangedEventArgs EventArgs { get; private set; }
	}
}
