using System.Collections.Generic;
using System.ComponentModel;

namespace BrasaTec.Common.UI
{
	/// <summary>
	/// Base of the settings classes whose setters store a changed value and then raise
	/// PropertyChanged.
	/// </summary>
	public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// False when value equals the field. Otherwise the value is stored in the field, the event
		/// is raised here too when raiseEvent is true, and true is returned.
		/// </summary>
		protected bool CheckPropertyChanged<T>(string propertyName, ref T field, ref T value, bool raiseEvent = false)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			field = value;
			if (raiseEvent)
				RaiseEventPropertyChanged(propertyName);
			return true;
		}

		protected void RaiseEventPropertyChanged(string propertyName)
			=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
