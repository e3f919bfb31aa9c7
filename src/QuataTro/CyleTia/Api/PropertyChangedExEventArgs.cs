/*
 * Extends the standard property-change event arguments with the old and new values and a flag for
 * changes made by undo or redo.
 */
using System.ComponentModel;

namespace QuataTro.CyleTia.Api
{
	public class PropertyChangedExEventArgs : PropertyChangedEventArgs
	{
		public readonly object OldValue;
		public readonly object NewValue;
		public readonly bool UndoRedoOperation;

		public PropertyChangedExEventArgs(string propertyName, object oldValue, object newValue, bool undoRedoOperation)
			: base(propertyName)
		{
			OldValue = oldValue;
			NewValue = newValue;
			UndoRedoOperation = undoRedoOperation;
		}
	}
}
