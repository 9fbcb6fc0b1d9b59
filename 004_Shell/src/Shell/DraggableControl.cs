using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Shell
{
	/// <summary>
	/// A control that starts a drag-and-drop operation when it is pressed with the left mouse button.
	/// </summary>
	public sealed class DraggableControl : UserControl
	{
		private IDropTarget _dropTarget;
		private object _dragElement;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public DraggableControl()
		{
		}


		/// <summary>
		/// Binds the control to the drop target that supplies the drag data and receives the drag notifications.
		/// </summary>
		/// <param name="parentContext">The drop target that supplies the drag data.</param>
		/// <param name="dragElement">The element that is dragged.</param>
		internal void Bind(IDropTarget parentContext, object dragElement)
		{
			// Save the parent context reference.
			_dropTarget = parentContext;
			_dragElement = dragElement;
			// The move cursor shows the control can be dragged once it is bound.
			Cursor = Cursors.SizeAll;
		}


		/// <summary>
		/// Raises the MouseDown event.
		/// </summary>
		/// <param name="e">A MouseButtonEventArgs that contains the event data.</param>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			// Let base version handle first.
			base.OnMouseDown(e);

			// Until Bind has supplied both a drop target and a non-null element, a press does
			// nothing.
			if ((_dropTarget is IDropTarget dropTarget) && (_dragElement != null))
			{
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					var dragData = dropTarget.GetDragData(_dragElement);
					var data = dragData.Item1;
					var allowedEffects = dragData.Item2;
					var dragIdentifierValue = dragData.Item3;
					// A host that returns None declines the drag; no start notice is sent, so
					// every ReleaseDrag is paired with one SetDropEffect.
					if (allowedEffects != DragDropEffects.None)
					{
						// Notify parent context when starting the drag operation.
						dropTarget.ReleaseDrag(dragIdentifierValue);

						// DragDrop.DoDragDrop blocks until the user drops or cancels, so
						// SetDropEffect below always runs after the drag has ended and gets the
						// final effect.
						var effect = DragDrop.DoDragDrop(this, data, allowedEffects);

						// Notify parent context when stopping the drag operation.
						dropTarget.SetDropEffect(effect, dragIdentifierValue);
					}
				}
			}
		}
	}
}
